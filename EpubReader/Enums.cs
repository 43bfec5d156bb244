namespace EpubReader.Enums
{
    public enum Direction
    {
        Next,
        Previous
    }

    /// <summary>
    /// Text size of the reader page (CSS font-size).
    /// </summary>
    public enum FontSizes
    {
        Small,
        Medium,
        Large,
        XLarge,
        XXLarge
    }

    /// <summary>
    /// Padding of the reader page (CSS padding), widest first.
    /// </summary>
    public enum Margins
    {
        M20,
        M15,
        M10,
        M5,
        M0
    }

    /// <summary>
    /// Colours of the reader page as "background;foreground", hex without '#'.
    /// </summary>
    public enum ColorMode
    {
        DayTime,
        Sepia,
        NightTime
    }

    public static class EnumExtensions
    {
        // Indexed by the enum values, so they follow the declaration order above.
        private static readonly string[] FontSizeValues = { "16px", "24px", "30px", "40px", "50px" };
        private static readonly string[] MarginValues = { "20px", "15px", "10px", "5px", "0px" };
        private static readonly string[] ColorModeValues = { "FFFFFF;000000", "D7D5BE;000000", "000000;FFFFFF" };

        public static string GetStringValue(this FontSizes value)
        {
            return FontSizeValues[(int)value];
        }

        public static string GetStringValue(this Margins value)
        {
            return MarginValues[(int)value];
        }

        public static string GetStringValue(this ColorMode value)
        {
            return ColorModeValues[(int)value];
        }
    }
}
