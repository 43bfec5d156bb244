namespace EpubReader
{
    /// <summary>
    /// A bookmark, highlight, note or last reading position as the bookmark files store it.
    /// imageSource names the list icon and so tells the kinds apart.
    /// </summary>
    public class Bookmark
    {
        public string ID { get; set; }

        public string Chapter { get; set; }

        public string ChapterOrder { get; set; }

        public string ChapterTitle { get; set; }

        public string SelectedText { get; set; }

        public string BookmarkValue { get; set; }

        public string imageSource { get; set; }

        public string NoteText { get; set; }
    }
}
