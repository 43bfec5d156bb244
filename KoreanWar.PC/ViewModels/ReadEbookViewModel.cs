using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Xml.Linq;
using KoreanWar.PC.Implements;
using EpubReader.Enums;
using EpubReader;

namespace KoreanWar.PC.ViewModels
{
    /// <summary>
    /// View model for the e-book reader page. It opens the book named by setting "fileName" ("/Name.epub",
    /// stored as App.EPubFolder/Name/Name.epub) and keeps the book's marks in BookMarks.xml beside it. The
    /// viewer settings are shared by all books in App.EPubFolder/ViewerSettings.xml. Both files use the
    /// element layout of EncyclopediaViewModel's files.
    /// </summary>
    public class ReadEbookViewModel : INotifyPropertyChanged
    {
        private Epub _Book;
        // App.EPubFolder/Name: the book's folder, which holds BookMarks.xml.
        private string _BookFolder = string.Empty;
        // The rangy scripts and HtmlRenderor.JSMethods, read once when the book opens.
        private string _Scripts = string.Empty;

        #region Constructor

        public ReadEbookViewModel()
        {
            GoBackCommand = new DelegateCommand(GoBack);
            ViewBookCommand = new DelegateCommand(ViewBook);
            SearchCommand = new DelegateCommand(Search);
            DeleteBookmarkCommand = new DelegateCommand(DeleteBookmark);
            OpenViewerSettingsCommand = new DelegateCommand(OpenViewerSettings);
            ApplyViewerSettingsCommand = new DelegateCommand(ApplyViewerSettings);
            CancelViewerSettingsCommand = new DelegateCommand(CancelViewerSettings);

            OpenBook();
        }

        #endregion

        #region Commands

        public ICommand GoBackCommand { get; private set; }
        // Opens the chapter whose href is the parameter (a search hit in another chapter).
        public ICommand ViewBookCommand { get; private set; }
        public ICommand SearchCommand { get; private set; }
        public ICommand DeleteBookmarkCommand { get; private set; }
        public ICommand OpenViewerSettingsCommand { get; private set; }
        public ICommand ApplyViewerSettingsCommand { get; private set; }
        public ICommand CancelViewerSettingsCommand { get; private set; }

        #endregion

        #region Command Functions

        //Navigates to the previous page, or to the books list if there is none
        private void GoBack(object param)
        {
            if (App.PreviousPage != string.Empty)
                App.Navigate(App.PreviousPage);
            else
                App.Navigate("/Views/Books.xaml");
        }

        private void ViewBook(object param)
        {
            if (param != null)
                LoadChapter(param.ToString());
        }

        //Searches the whole book for SearchedText and lists the hits
        private void Search(object param)
        {
            SearchResults.Clear();
            if (_Book == null || string.IsNullOrEmpty(SearchedText))
                return;

            foreach (SearchContent item in _Book.Search(SearchedText))
                SearchResults.Add(item);

            if (SearchResults.Count == 0)
                MessageBox.Show("No results found!");
        }

        //open the settings popup
        private void OpenViewerSettings(object param)
        {
            ReadViewerSettings();
            Popup pop = param as Popup;
            if (pop != null)
                pop.IsOpen = true;
        }

        //store the settings, close the popup and show the page again with them
        private void ApplyViewerSettings(object param)
        {
            using (IsolatedStorageFile isStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!isStore.DirectoryExists(App.EPubFolder))
                    isStore.CreateDirectory(App.EPubFolder);

                // Same elements as the encyclopedia's ViewerSettings.xml; enums are written by name.
                XDocument settings = new XDocument(new XElement("Settings",
                    new XElement("FontSizes", this.FontSize.ToString()),
                    new XElement("Margin", this.Margin.ToString()),
                    new XElement("ColorModes", this.ColorMode.ToString()),
                    new XElement("Message", "Msg")));

                using (IsolatedStorageFileStream setting = new IsolatedStorageFileStream(App.EPubFolder + "/ViewerSettings.xml", FileMode.Create, isStore))
                    settings.Save(setting);
            }

            Popup pop = param as Popup;
            if (pop != null)
                pop.IsOpen = false;

            MessageBox.Show("Your Book settings are saved now.");
            RefreshPage();
        }

        //cancel the setting and close the popup
        private void CancelViewerSettings(object param)
        {
            ReadViewerSettings();
            Popup pop = param as Popup;
            if (pop != null)
                pop.IsOpen = false;
        }

        //read the saved viewer settings
        private void ReadViewerSettings()
        {
            using (IsolatedStorageFile isStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                string FileName = App.EPubFolder + "/ViewerSettings.xml";
                if (!isStore.FileExists(FileName))
                {
                    // Nothing stored yet: the defaults, so a choice that was not applied does not stay.
                    this.Margin = Margins.M0;
                    this.FontSize = FontSizes.Small;
                    this.ColorMode = ColorMode.DayTime;
                    return;
                }

                try
                {
                    XDocument document;
                    using (IsolatedStorageFileStream settingStream = isStore.OpenFile(FileName, FileMode.Open))
                        document = XDocument.Load(settingStream);

                    this.Margin = (Margins)Enum.Parse(typeof(Margins), document.Root.Element("Margin").Value, true);
                    this.FontSize = (FontSizes)Enum.Parse(typeof(FontSizes), document.Root.Element("FontSizes").Value, true);
                    this.ColorMode = (ColorMode)Enum.Parse(typeof(ColorMode), document.Root.Element("ColorModes").Value, true);
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion

        #region Open Book and Chapters

        private void OpenBook()
        {
            IsolatedStorageSettings userSettings = IsolatedStorageSettings.ApplicationSettings;
            if (!userSettings.Contains("fileName"))
                return;

            string fileName = userSettings["fileName"].ToString().TrimStart('/');
            _BookFolder = App.EPubFolder + "/" + fileName.Substring(0, fileName.LastIndexOf('.'));

            ReadViewerSettings();

            try
            {
                using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // The page script needs both rangy scripts, which the App copies into isolated storage.
                    _Scripts = @"<script type='text/javascript' language='javascript'>";
                    foreach (string script in new string[] { "Scripts/rangy-core.js", "Scripts/rangy-serializer.js" })
                    {
                        if (iso.FileExists(script))
                        {
                            using (IsolatedStorageFileStream readStream = iso.OpenFile(script, FileMode.Open))
                            using (StreamReader readFile = new StreamReader(readStream))
                                _Scripts += readFile.ReadToEnd() + ' ';
                        }
                    }
                    _Scripts += HtmlRenderor.JSMethods;

                    using (IsolatedStorageFileStream stream = iso.OpenFile(_BookFolder + "/" + fileName, FileMode.Open, FileAccess.Read))
                        _Book = new Epub(stream);
                }
            }
            catch (Exception)
            {
                MessageBox.Show("An error Occured during book Loading. Please try it later.");
                return;
            }

            ReadBookMarkData();

            if (_Book.Chapters.Count > 0)
                LoadChapter(_Book.Chapters[0].Href);

            // The search text of the Books page comes along with the book.
            string searched = userSettings.Contains("BookSearchedText") ? userSettings["BookSearchedText"] as string : null;
            if (!string.IsNullOrEmpty(searched))
            {
                SearchedText = searched;
                Search(null);
            }
        }

        /// <summary>
        /// Shows the chapter with the given href. The page script sends "#href" (or "#href#fragment");
        /// the '#' and the fragment are dropped. An href that is no chapter of the book is ignored.
        /// </summary>
        public void LoadChapter(string href)
        {
            if (_Book == null || href == null)
                return;

            href = href.TrimStart('#');
            if (href.Contains("#"))
                href = href.Substring(0, href.IndexOf('#'));

            Chapter chapter = _Book.Chapters.FirstOrDefault(c => Uri.UnescapeDataString(c.Href) == Uri.UnescapeDataString(href));
            string html = chapter != null ? _Book.GetChapterHtml(chapter.Href) : null;
            if (html == null)
                return;

            // Set first: links are resolved against the open chapter.
            ChapterName = chapter.Href;
            ChapterTitle = chapter.Title;
            BookRead = "0%";

            // The book's PNG and JPEG images (data: URIs), the ones BitmapImage decodes, hand their
            // source to the page for the image window; links to other documents of the book come
            // back as "#href".
            html = Regex.Replace(html, @"<img\b(?=[^>]*\ssrc\s*=\s*[""']data:image/(?:png|jpe?g);)", @"<img onclick=""PopupImageStream(this)""", RegexOptions.IgnoreCase);
            html = Regex.Replace(html, @"(?<prefix><a\s[^>]*?)href\s*=\s*(?<q>[""'])(?<href>[^""'#:][^""':]*)\k<q>", new MatchEvaluator(this.LinkEvaluator), RegexOptions.IgnoreCase);

            ChapterHtml = BuildPage(chapter.Title, html);
        }

        // <a href="ch2.xhtml#n1"> in Text/ch1.xhtml becomes a link that sends "#Text/ch2.xhtml".
        private string LinkEvaluator(Match match)
        {
            string href = new Uri(new Uri("http://book/" + ChapterName), match.Groups["href"].Value).AbsolutePath.TrimStart('/');
            return match.Groups["prefix"].Value + @"href=""#"" onclick=""" + NotifyScript(href) + @"""";
        }

        private static string NotifyScript(string href)
        {
            return "window.external.notify('#" + href.Replace("'", "\\'") + "');return false;";
        }

        /// <summary>
        /// Shows the contents page: one link per chapter, each sending "#href" to the page.
        /// </summary>
        public void LoadTOC()
        {
            if (_Book == null)
                return;

            XElement toc = new XElement("div",
                new XElement("h2", _Book.Title ?? string.Empty),
                from c in _Book.Chapters
                select new XElement("p", new XElement("a", new XAttribute("href", "#"), new XAttribute("onclick", NotifyScript(c.Href)), c.Title ?? c.Href)));

            // No chapter is open, so the code-behind applies no marks to this page.
            ChapterName = string.Empty;
            ChapterTitle = "Contents";
            BookRead = string.Empty;
            ChapterHtml = BuildPage(ChapterTitle, toc.ToString());
        }

        /// <summary>
        /// Shows the next or previous chapter in spine order; from the contents page Next shows the
        /// first chapter. At either end nothing changes, with a message when ShowMessage is set.
        /// </summary>
        public void LoadNextChapter(Direction direction, bool ShowMessage)
        {
            if (_Book == null)
                return;

            int index = _Book.Chapters.FindIndex(c => c.Href == ChapterName) + (direction == Direction.Next ? 1 : -1);

            if (index >= 0 && index < _Book.Chapters.Count)
                LoadChapter(_Book.Chapters[index].Href);
            else if (ShowMessage)
                MessageBox.Show(direction == Direction.Next ? "This is the last chapter." : "This is the first chapter.");
        }

        // Builds the page again, e.g. with new viewer settings.
        private void RefreshPage()
        {
            if (!string.IsNullOrEmpty(ChapterName))
                LoadChapter(ChapterName);
            else
                LoadTOC();
        }

        // The page as OpenArticle builds an article: the body carries the selection handler and the
        // viewer settings' style.
        private string BuildPage(string title, string body)
        {
            string metaTag = @"<meta name=""viewport"" content=""width=device-width"" />";
            metaTag += @"<style type=""text/css"">img{max-width:100%;}</style>";

            string[] ArrColorMode = this.ColorMode.GetStringValue().Split(';');

            var strBody = @"<body onmouseup=onMouseUp(); style=""font-size:" + this.FontSize.GetStringValue() + @";padding:" + this.Margin.GetStringValue() + @";background-color:#" + ArrColorMode[0] + @";color:#" + ArrColorMode[1] + @""">";

            return string.Format(HtmlRenderor._HtmlTemplate, System.Windows.Browser.HttpUtility.HtmlEncode(title ?? string.Empty), metaTag,
                strBody + body, string.Empty, _Scripts);
        }

        /// <summary>
        /// The page sends its scroll height and scroll position: 1200 of 4800 shows "25%".
        /// </summary>
        public void ApplyBookRead(float total, float current)
        {
            if (total > 0)
                BookRead = ((int)Math.Min(100, current * 100 / total)).ToString() + "%";
        }

        #endregion

        #region Add, Read and Delete the Book Marks

        /// <summary>
        /// Stores a mark of the open chapter from a page message: "value#selectedText" (bookmark 0,
        /// highlight 1) or "value#selectedText#note" (new note 2, edited note 3). Messages without '#'
        /// are the script's other messages and are ignored. The page argument is not used.
        /// </summary>
        public void SaveBookMarkData(string BookMarkValue, int SelectedCommand, KoreanWar.PC.Views.ReadEBook page)
        {
            string[] Images = { @"\Images\bookmark.png", @"\Images\Highlight.png", @"\Images\note_add.png", @"\Images\note_add.png" };
            if (!BookMarkValue.Contains("#") || SelectedCommand < 0 || SelectedCommand >= Images.Length || string.IsNullOrEmpty(ChapterName))
                return;

            // Only notes have a third part; the selected text of a bookmark may itself hold '#'.
            string SelectedText = BookMarkValue.Substring(BookMarkValue.IndexOf('#') + 1);
            BookMarkValue = BookMarkValue.Substring(0, BookMarkValue.IndexOf('#'));
            string notetext = string.Empty;
            if (SelectedCommand >= 2 && SelectedText.Contains("#"))
            {
                notetext = SelectedText.Substring(SelectedText.IndexOf('#') + 1);
                SelectedText = SelectedText.Substring(0, SelectedText.IndexOf('#'));
            }

            if (SelectedText.Trim() == string.Empty && SelectedCommand == 1)
            {
                MessageBox.Show("Please select text to continue!");
                return;
            }

            using (var iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                var FileName = _BookFolder + "/BookMarks.xml";
                XDocument xml = null;

                if (iso.FileExists(FileName))
                {
                    try
                    {
                        using (var isoStream = iso.OpenFile(FileName, FileMode.Open))
                            xml = XDocument.Load(isoStream);
                    }
                    catch (Exception)
                    {
                        // An unreadable file is started again.
                    }
                }
                if (xml == null)
                    xml = new XDocument(new XElement("BookMarks"));

                // Stored Base64-encoded, as the encyclopedia stores them.
                string value = EncyclopediaViewModel.ConvertToBase64String(BookMarkValue);

                // An entry with the same value is not duplicated; only its note is replaced.
                XElement row = xml.Root.Elements("BookMark").FirstOrDefault(item => (string)item.Element("BookmarkValue") == value);
                if (row != null)
                    row.SetElementValue("Note", notetext);
                else
                    xml.Root.Add(new XElement("BookMark",
                        new XElement("ID", xml.Root.Elements().Count().ToString()),
                        new XElement("Chapter", ChapterName),
                        new XElement("ChapterName", ChapterTitle),
                        new XElement("SelectedText", EncyclopediaViewModel.ConvertToBase64String(SelectedText)),
                        new XElement("BookmarkValue", value),
                        new XElement("Image", Images[SelectedCommand]),
                        new XElement("Note", notetext)));

                using (var isoStream = new IsolatedStorageFileStream(FileName, FileMode.Create, iso))
                    xml.Save(isoStream);
            }

            MessageBox.Show("Inserted Successfully!");
            ReadBookMarkData();
        }

        // Fills the three lists from the book's BookMarks.xml; the Image path decides the list.
        private void ReadBookMarkData()
        {
            BookmarkData.Clear();
            Highlighters.Clear();
            Notes.Clear();

            using (var iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                var FileName = _BookFolder + "/BookMarks.xml";
                if (!iso.FileExists(FileName))
                    return;

                try
                {
                    XDocument document;
                    using (var isoStream = iso.OpenFile(FileName, FileMode.Open))
                        document = XDocument.Load(isoStream);

                    foreach (XElement d in document.Root.Elements("BookMark"))
                    {
                        Bookmark item = new Bookmark()
                        {
                            ID = (string)d.Element("ID"),
                            Chapter = (string)d.Element("Chapter"),
                            ChapterTitle = (string)d.Element("ChapterName") ?? string.Empty,
                            SelectedText = EncyclopediaViewModel.ConvertFromBase64String((string)d.Element("SelectedText")),
                            BookmarkValue = EncyclopediaViewModel.ConvertFromBase64String((string)d.Element("BookmarkValue")),
                            imageSource = (string)d.Element("Image"),
                            NoteText = (string)d.Element("Note")
                        };

                        if (item.imageSource == @"\Images\Highlight.png")
                            Highlighters.Add(item);
                        else if (item.imageSource == @"\Images\note_add.png")
                            Notes.Add(item);
                        else
                            BookmarkData.Add(item);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        // delete the mark whose (plain) BookmarkValue is the parameter
        private void DeleteBookmark(object param)
        {
            if (param == null)
            {
                MessageBox.Show("Cannot delete bookmark at this time. Please try it later.");
                return;
            }

            using (var iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                var FileName = _BookFolder + "/BookMarks.xml";
                if (iso.FileExists(FileName))
                {
                    XDocument xml;
                    using (var isoStream = iso.OpenFile(FileName, FileMode.Open))
                        xml = XDocument.Load(isoStream);

                    string value = EncyclopediaViewModel.ConvertToBase64String(param.ToString());
                    XElement row = xml.Root.Elements("BookMark").FirstOrDefault(item => (string)item.Element("BookmarkValue") == value);
                    if (row != null)
                        row.Remove();

                    using (var isoStream = new IsolatedStorageFileStream(FileName, FileMode.Create, iso))
                        xml.Save(isoStream);
                }
            }

            ReadBookMarkData();
            MessageBox.Show("Deleted successfully!");
        }

        #endregion

        #region Chapter Variables

        private string _ChapterHtml;
        // The whole page of the open chapter or of the contents, shown through WebBrowserHelper.Html.
        public string ChapterHtml
        {
            get { return _ChapterHtml; }
            set
            {
                _ChapterHtml = value;
                NotifyPropertyChanged("ChapterHtml");
            }
        }

        private string _ChapterName = string.Empty;
        // The open chapter's href; empty on the contents page.
        public string ChapterName
        {
            get { return _ChapterName; }
            set
            {
                _ChapterName = value;
                NotifyPropertyChanged("ChapterName");
            }
        }

        private string _ChapterTitle = string.Empty;
        public string ChapterTitle
        {
            get { return _ChapterTitle; }
            set
            {
                _ChapterTitle = value;
                NotifyPropertyChanged("ChapterTitle");
            }
        }

        private string _BookRead = string.Empty;
        // How much of the chapter has been scrolled through, as "25%".
        public string BookRead
        {
            get { return _BookRead; }
            set
            {
                _BookRead = value;
                NotifyPropertyChanged("BookRead");
            }
        }

        private string selectedBookmarkVal = string.Empty;
        // "value#image path" of a mark in another chapter, moved to once that chapter has loaded.
        public string SelectedBookmarkVal
        {
            get { return selectedBookmarkVal; }
            set
            {
                selectedBookmarkVal = value;
                NotifyPropertyChanged("SelectedBookmarkVal");
            }
        }

        #endregion

        #region Search

        private string _SearchedText = string.Empty;
        public string SearchedText
        {
            get { return _SearchedText; }
            set
            {
                _SearchedText = value ?? string.Empty;
                NotifyPropertyChanged("SearchedText");
            }
        }

        ObservableCollection<SearchContent> searchResults = new ObservableCollection<SearchContent>();
        public ObservableCollection<SearchContent> SearchResults
        {
            get { return searchResults; }
        }

        #endregion

        #region Viewer Settings

        private FontSizes _FontSize = FontSizes.Small;
        public FontSizes FontSize
        {
            get { return _FontSize; }
            set
            {
                _FontSize = value;
                NotifyPropertyChanged("FontSize");
            }
        }

        private Margins _Margin = Margins.M0;
        public Margins Margin
        {
            get { return _Margin; }
            set
            {
                _Margin = value;
                NotifyPropertyChanged("Margin");
            }
        }

        private ColorMode _ColorMode = ColorMode.DayTime;
        public ColorMode ColorMode
        {
            get { return _ColorMode; }
            set
            {
                _ColorMode = value;
                NotifyPropertyChanged("ColorMode");
            }
        }

        #endregion

        #region Bookmarks

        ObservableCollection<Bookmark> bookmarkData = new ObservableCollection<Bookmark>();
        public ObservableCollection<Bookmark> BookmarkData
        {
            get { return bookmarkData; }
        }

        ObservableCollection<Bookmark> highlighters = new ObservableCollection<Bookmark>();
        public ObservableCollection<Bookmark> Highlighters
        {
            get { return highlighters; }
        }

        ObservableCollection<Bookmark> notes = new ObservableCollection<Bookmark>();
        public ObservableCollection<Bookmark> Notes
        {
            get { return notes; }
        }

        #endregion

        #region Notify Property Changed
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
