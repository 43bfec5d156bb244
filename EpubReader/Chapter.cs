namespace EpubReader
{
    /// <summary>
    /// One spine document of an EPUB, in reading order.
    /// </summary>
    public class Chapter
    {
        /// <summary>
        /// The document's path as the OPF manifest gives it (relative to the OPF, possibly URL-escaped).
        /// </summary>
        public string Href { get; set; }

        /// <summary>
        /// The NCX title of the document, or its href when the NCX has no entry for it.
        /// </summary>
        public string Title { get; set; }
    }
}
