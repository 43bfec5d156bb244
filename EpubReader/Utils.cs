using System.Text.RegularExpressions;

namespace EpubReader
{
    /// <summary>
    /// Shared helpers of the reader.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Regex options for case-insensitive matching of HTML (tag and attribute names).
        /// </summary>
        public const RegexOptions REO_ci = RegexOptions.IgnoreCase;
    }
}
