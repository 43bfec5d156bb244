namespace EpubReader
{
    /// <summary>
    /// One hit of Epub.Search. Chapter and Filename both hold the chapter's href; Position is the
    /// 0-based ordinal of the hit within that chapter, as the page script's FindTextByPosition
    /// counts them.
    /// </summary>
    public class SearchContent
    {
        public string Chapter { get; set; }

        public string Filename { get; set; }

        public int Position { get; set; }
    }
}
