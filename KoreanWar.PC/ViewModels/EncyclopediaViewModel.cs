/*
 * Drives an encyclopedia screen: a list of articles kept as Encyclopedia.xml in isolated storage
 * and filtered by typed text or a letter, plus one open article rendered as an HTML page with
 * viewer settings, embedded images and saved marks. A server call returns JSON that is rewritten
 * as that XML file, and LoadEncyclopediaFromIsolatedStorage then refills EncyclopediaItems in
 * place for the paged view. Setting SelectedArticleId runs the article path: settings are read,
 * OpenArticle builds the page into the list item's Path and ArticleData, and BookMarks.xml is read
 * into three collections. Bookmarks, highlights and notes share that file, their values stored as
 * base64 of UTF-8 text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using System.Text;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Xml.Linq;
using System.Net;
using System.IO.IsolatedStorage;
using System.IO;
using Newtonsoft.Json;
using System.Linq;
using KoreanWar.PC.Views;
using KoreanWar.PC.Implements;
using EpubReader.Enums;
using EpubReader;

namespace KoreanWar.PC.ViewModels
{
    /// <summary>
    /// Every settable property below raises PropertyChanged with its own name through
    /// NotifyPropertyChanged, and several setters also reload data, so assigning a property here
    /// can read files or rebuild the article page.
    /// </summary>
    public class EncyclopediaViewModel : INotifyPropertyChanged
    {

        #region Constructor

        public EncyclopediaViewModel()
        {
            // Created before anything else: the TextToSearch setter below reloads the list
            // straight away and fills this collection, so it has to exist first.
            this.EncyclopediaItems = new ObservableCollection<KWEntities.Encyclopedia>();
            GoBackCommand = new DelegateCommand(GoBack);
            SearchCommand = new DelegateCommand(Search);
            AlphabetSearchCommand = new DelegateCommand(AlphabetSearch);
            ViewArticlePageCommand = new DelegateCommand(ViewArticlePage);
            SyncEncyclopediaCommand = new DelegateCommand(LoadEncyclopedia);
            OpenViewerSettingsCommand = new DelegateCommand(OpenViewerSettings);
            ApplyViewerSettingsCommand = new DelegateCommand(ApplyViewerSettings);
            CancelViewerSettingsCommand = new DelegateCommand(CancelViewerSettings);
            PrevArticleCommand = new DelegateCommand(PrevArticle);
            NextArticleCommand = new DelegateCommand(NextArticle);
            ClearCommand = new DelegateCommand(clearSearch);
            DeleteBookmarkCommand = new DelegateCommand(DeleteBookmark);
            

            // App.EncyclopediaSearchTextValue is set when an article is opened, so a list page
            // built again afterwards gets the same filter back. Setting TextToSearch already
            // reloads the list through its setter, which is why only the other branch loads
            // directly.
            if (App.EncyclopediaSearchTextValue != string.Empty)
            { 
                this.TextToSearch = App.EncyclopediaSearchTextValue;
            }

            else
                LoadEncyclopediaFromIsolatedStorage();



            // The paged view wraps the same collection instance, so the loader's Clear and Add
            // calls show through it without the view being replaced.
            this.EncyclopediaList = new PagedCollectionView(EncyclopediaItems);


        }

        #endregion

        #region Commands

        /// <summary>
        /// Each command wraps one handler below, which receives the command parameter as param.
        /// </summary>
        public ICommand GoBackCommand { get; private set; }
        public ICommand GoHomeCommand { get; private set; }
        public ICommand SearchCommand { get; private set; }
        public ICommand AlphabetSearchCommand { get; private set; }
        public ICommand ViewArticlePageCommand { get; private set; }
        public ICommand SyncEncyclopediaCommand { get; private set; }
        public ICommand OpenViewerSettingsCommand { get; set; }
        public ICommand ApplyViewerSettingsCommand { get; set; }
        public ICommand DeleteBookmarkCommand { get; set; }
        public ICommand CancelViewerSettingsCommand { get; set; }
        public ICommand PrevArticleCommand { get; private set; }
        public ICommand NextArticleCommand { get; private set; }

        //Clears the search text
        public ICommand ClearCommand { get; set; }

        #endregion

        #region Command Functions

        //Navigates to the previous page, or to the encyclopedia list if there is none
        private void GoBack(object param)
        {
            // PreviousPage is set to the list page by ViewArticlePage; an empty value means no
            // earlier page was recorded, and the list page is used.
            if (App.PreviousPage != string.Empty)
            {
                App.Navigate(App.PreviousPage);
            }
            else
                App.Navigate("/Views/Encyclopedia.xaml");
        }

        //Filters the collection of encyclopedia articles based on the search text
        private void Search(object param)
        {
            // SearchedText keeps the submitted term for display, while the filter itself reads
            // TextToSearch; the list was already reloaded when TextToSearch was set, so this call
            // loads it again with the same filter.
            this.SearchedText = TextToSearch;
            LoadEncyclopediaFromIsolatedStorage();
        }

        //Resets the search text to an empty string and reloads the list
        private void clearSearch(object param)
        {
            try
            {
                // Only a non-blank term is cleared. Setting TextToSearch to empty reloads the full
                // list through the setter, and Search then records the empty term in SearchedText;
                // the argument handed to Search is not used by it.
                if(TextToSearch != null)
                    if(TextToSearch.Trim() != string.Empty)
                    {
                        TextToSearch = string.Empty;
                        Search(TextToSearch);
                    }
                    
            }
            catch (Exception exp)
            {
                // The whole exception text, stack included, is shown to the user.
                System.Windows.MessageBox.Show(exp.ToString()); 
            }

        }

        //Filters the collection of encyclopedia articles based on the letter passed in or All
        private void AlphabetSearch(object param)
        {
            // param is a letter or "All"; the setter turns "All" into an empty filter. A
            // one-character value takes the StartsWith branch of the loader, so "B" lists names
            // beginning with b in either case. The setter has already reloaded, so the next call
            // repeats the same load.
            this.TextToSearch = param.ToString();
            LoadEncyclopediaFromIsolatedStorage();
        }

        //Navigates to the article page with the article passed in
        private void ViewArticlePage(object param)
        {
            // The default is never used: the method either assigns param's text or returns, and
            // the URL below is built from param directly.
            string SelectedArticle = "0";

            if (param!=null)
                if(!string.IsNullOrEmpty(param.ToString()))
                    SelectedArticle = param.ToString();
                else
                {
                    MessageBox.Show("Please select an article to view.");
                    return;
                }
            else
            {
                MessageBox.Show("Please select an article to view.");
                return;
            }

            // Recorded so GoBack on the article page returns to the list.
            App.PreviousPage = "/Views/Encyclopedia.xaml";

            // For param 12 and a filter of tank the page address becomes
            // /Views/ReadArticle.xaml?id=12&text=tank; with no filter only the id is passed.
            var Url = "/Views/ReadArticle.xaml?id=" + param.ToString();
            if (!string.IsNullOrEmpty(this.TextToSearch))
                Url += "&text=" + this.TextToSearch;            

            // Stored on App so the constructor of the next list view model restores this filter.
            App.EncyclopediaSearchTextValue = this.TextToSearch;

            App.Navigate(Url);
        }

        //open the settings popup 
        private void OpenViewerSettings(object param)
        {
            // The stored values are read first so the popup shows them and not a choice left over
            // from an earlier edit that was never applied. A parameter that is not a Popup still
            // reloads the settings but opens nothing.
            ReadViewerSettings();
            if (param != null)
            {
                if (param is Popup)
                {
                    Popup pop = param as Popup;
                    pop.IsOpen = true;
                }
            }
        }

        //apply the settings and refresh the page
        private void ApplyViewerSettings(object param)
        {
            IsolatedStorageFile isStore = IsolatedStorageFile.GetUserStoreForApplication();
            string FileName = App.EncyclopediaFolder + "/ViewerSettings.xml";

            if (!isStore.DirectoryExists(App.EncyclopediaFolder))
                isStore.CreateDirectory(App.EncyclopediaFolder);

            // FileMode.Create replaces any earlier file, so it holds only the three current
            // values. Enum ToString writes the member names, which ReadViewerSettings parses back
            // without regard to case.
            using (IsolatedStorageFileStream setting = new IsolatedStorageFileStream(FileName, FileMode.Create, isStore))
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;

                using (XmlWriter settingsWriter = XmlWriter.Create(setting, settings))
                {
                    // The element names FontSizes, Margin and ColorModes must match those
                    // ReadViewerSettings reads; the Message element is not read back there.
                    settingsWriter.WriteStartElement("Settings", "");

                    settingsWriter.WriteStartElement("FontSizes", "");
                    settingsWriter.WriteString(this.FontSize.ToString());
                    settingsWriter.WriteEndElement();

                    settingsWriter.WriteStartElement("Margin", "");
                    settingsWriter.WriteString(this.Margin.ToString());
                    settingsWriter.WriteEndElement();

                    settingsWriter.WriteStartElement("ColorModes", "");
                    settingsWriter.WriteString(this.ColorMode.ToString());
                    settingsWriter.WriteEndElement();

                    settingsWriter.WriteStartElement("Message", "");
                    settingsWriter.WriteString("Msg");
                    settingsWriter.WriteEndElement();

                    // WriteEndDocument also closes the still-open Settings element before the
                    // flush.
                    settingsWriter.WriteEndDocument();
                    settingsWriter.Flush();
                }
            }


            MessageBox.Show("Your Encyclopedia settings are saved now.");
            // The list is read again, so the open article's Path is its own body, not the page
            // built from it before; true makes OpenArticle build the page with the new settings.
            LoadEncyclopediaFromIsolatedStorage();
            OpenArticle(true);
        }

        /// <summary>
        /// Reads BookMarks.xml, decodes each entry and sorts it by its Image value into
        /// Highlighters, Notes or BookmarkData; entries with any other picture, such as bookmarks
        /// and the last-position mark, land in BookmarkData, and entries with no Image element are
        /// dropped. Any exception while reading or decoding is swallowed and leaves the collections
        /// as filled so far.
        /// </summary>
        private void ReadBookMarkData()
        {
            using (var iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                var strEncyFolder = App.EncyclopediaFolder;
                var FileName = strEncyFolder + "/BookMarks.xml";

                // The folder is created even though this method only reads, so later saves find it
                // in place.
                if (!iso.DirectoryExists(strEncyFolder))
                    iso.CreateDirectory(strEncyFolder);

                if (iso.FileExists(FileName))
                {
                    try
                    {
                        List<Bookmark> lstBookmarks = new List<Bookmark>();
                        using (var isoStream = iso.OpenFile(FileName, FileMode.Open))
                        {
                            using (var sr = new StreamReader(isoStream))
                            {
                                // The XML reader reads isoStream directly; the StreamReader around
                                // the same stream is not read from.
                                using (XmlReader xmlReader = XmlReader.Create(isoStream))
                                {
                                    XDocument document = XDocument.Load(xmlReader);
                                    // Only elements named BookMark are read. A missing child
                                    // element gives null through the string conversion.
                                    // ChapterOrder is filled from ChapterName, which is where
                                    // SaveBookMarkData writes the article title.
                                    lstBookmarks = (from d in document.Descendants("BookMark")
                                                    select new Bookmark()
                                                    {
                                                        ID = (string)d.Element("ID"),
                                                        Chapter = (string)d.Element("Chapter"),
                                                        ChapterOrder = (string)d.Element("ChapterName"),
                                                        SelectedText = (string)d.Element("SelectedText"),
                                                        BookmarkValue = (string)d.Element("BookmarkValue"),
                                                        imageSource = (string)d.Element("Image"),
                                                        NoteText = (string)d.Element("Note")
                                                    }).ToList();
                                    xmlReader.Close();
                                    xmlReader.Dispose();
                                }
                                sr.DiscardBufferedData();
                                sr.Close();
                                sr.Dispose();
                            }
                            isoStream.Close();
                            isoStream.Dispose();
                        }

                        // The bound collections are cleared and refilled in place, so repeated
                        // reads never duplicate entries and the views keep the same instances.
                        highlighters.Clear();
                        Notes.Clear();
                        BookmarkData.Clear();
                        foreach (Bookmark item in lstBookmarks)
                        {
                            // Stored values are base64 of UTF-8 text; a missing BookmarkValue or
                            // SelectedText makes Convert.FromBase64String throw, which ends the
                            // loop through the catch below with the entries added so far kept.
                            item.BookmarkValue = ConvertFromBase64String(item.BookmarkValue);
                            item.SelectedText = ConvertFromBase64String(item.SelectedText);
                            // These picture paths must match the strings SaveBookMarkData writes;
                            // the comparison is exact and case-sensitive.
                            if (null != item.imageSource)
                                if (item.imageSource == @"\Images\Highlight.png")
                                    this.highlighters.Add(item);
                                else if (item.imageSource.Equals(@"\Images\note_add.png"))
                                    this.Notes.Add(item);
                                else
                                    this.BookmarkData.Add(item);

                        }
                    }
                    catch (Exception ex)
                    {

                    }
                }
                else
                {
                    // With no file the properties get new empty collections, which raises
                    // PropertyChanged for each so bindings pick up the new instances.
                    BookmarkData = new ObservableCollection<Bookmark>();
                    Highlighters = new ObservableCollection<Bookmark>();
                    Notes = new ObservableCollection<Bookmark>();
                }
                iso.Dispose();

            }
        }

        /// <summary>
        /// UTF-8 bytes, then base64: "Hi" gives bytes 0x48 0x69 and returns "SGk=". An empty string
        /// returns an empty string.
        /// </summary>
        public static String ConvertToBase64String(string OriginalString)
        {
            UTF8Encoding utf8 = new UTF8Encoding();
            byte[] converted = utf8.GetBytes(OriginalString);
            return Convert.ToBase64String(converted);
        }

        /// <summary>
        /// Reverses ConvertToBase64String, so "SGk=" returns "Hi". Text that is not valid base64
        /// makes Convert.FromBase64String throw a FormatException, and null makes it throw
        /// ArgumentNullException.
        /// </summary>
        public static string ConvertFromBase64String(string Base64String)
        {
            byte[] converted = Convert.FromBase64String(Base64String);
            return Encoding.UTF8.GetString(converted, 0, converted.Length);
        }

        // delete the bookmark 
        private void DeleteBookmark(object param)
        {
            // param is the plain bookmark value; it is encoded the way SaveBookMarkData stores it
            // so the stored text compares equal. Only the first matching entry is removed, looking
            // among BookMark elements first and Highlight elements only when no BookMark matches.
            // A null param shows the retry message and touches no file.
            if (param != null)
            {
                using (var iso = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    var strEncyFolder = App.EncyclopediaFolder;
                    var FileName = strEncyFolder + "/BookMarks.xml";

                    if (!iso.DirectoryExists(strEncyFolder))
                        iso.CreateDirectory(strEncyFolder);

                    if (iso.FileExists(FileName))
                    {
                        XDocument xml;
                        using (var isoStream = iso.OpenFile(FileName, FileMode.Open, FileAccess.ReadWrite))
                        {
                            // The document is loaded fully and the stream closed before the file
                            // is reopened with FileMode.Create, which truncates it for the
                            // rewrite.
                            xml = XDocument.Load(isoStream);
                            // For a value of abc the encoded form compared below is YWJj.
                            byte[] encDataByte = System.Text.Encoding.UTF8.GetBytes(param.ToString());
                            param = Convert.ToBase64String(encDataByte);
                            if (xml.Root.Elements("BookMark").Where(item => item.Element("BookmarkValue").Value == param.ToString()).Any())
                            {
                                xml.Root.Elements("BookMark").Where(item => item.Element("BookmarkValue").Value == param.ToString()).FirstOrDefault().Remove();

                            }
                            else if (xml.Root.Elements("Highlight").Where(item => item.Element("BookmarkValue").Value == param.ToString()).Any())
                            {
                                xml.Root.Elements("Highlight").Where(item => item.Element("BookmarkValue").Value == param.ToString()).FirstOrDefault().Remove();
                            }
                            isoStream.Close();
                            isoStream.Dispose();
                        }
                        // The whole document, minus the removed entry, is written back over the
                        // old file.
                        using (var isoStream = new IsolatedStorageFileStream(FileName, FileMode.Create, iso))
                        {
                            xml.Save(isoStream);
                            isoStream.Close();
                            isoStream.Dispose();
                        }
                    }
                    iso.Dispose();
                }
                // Reading the file again makes the bound lists drop the deleted entry.
                ReadBookMarkData();
                MessageBox.Show("Deleted successfully!");
            }
            else
            {
                MessageBox.Show("Cannot delete bookmark at this time. Please try it later.");
            }
        }

        //cancel the setting and close the popup
        private void CancelViewerSettings(object param)
        {
            // Reading the stored values overwrites FontSize, Margin and ColorMode, undoing choices
            // made in the popup that were never applied, before the popup closes.
            ReadViewerSettings();
            if (param != null)
            {
                if (param is Popup)
                {
                    Popup pop = param as Popup;
                    pop.IsOpen = false;
                }
            }
        }

        /// <summary>
        /// Steps back one place in the current, possibly filtered, list. SelectedArticleId must
        /// parse as an integer or int.Parse throws. With five items and the open article at index
        /// 2, the id of index 1 is selected, and that setter rebuilds the page and marks; at index
        /// 0 nothing changes.
        /// </summary>
        private void PrevArticle(object param)
        {
            int selArticleID = int.Parse(this.SelectedArticleId);
            var currentArticle = EncyclopediaItems.FirstOrDefault(t => t.ServerEncyclopediaID.Equals(selArticleID));
            if (currentArticle != null)
            {
                int selArticle = EncyclopediaItems.IndexOf(currentArticle);
                if (selArticle > 0)
                {
                    selArticle = selArticle - 1;
                    var prevArticle = EncyclopediaItems[selArticle];
                    if (prevArticle != null)
                    {
                        SelectedArticleId = prevArticle.ServerEncyclopediaID.ToString();
                    }
                }
            }
            else
            {
                MessageBox.Show("Please select first article and then use this navigation button.");
            }
        }

        /// <summary>
        /// Mirror of PrevArticle: with five items and the open article at index 4, the Count - 1
        /// limit stops it and nothing changes; at index 2 the id of index 3 is selected.
        /// SelectedArticleId must parse as an integer.
        /// </summary>
        private void NextArticle(object param)
        {
            int selArticleID = int.Parse(this.SelectedArticleId);
            var currentArticle = EncyclopediaItems.FirstOrDefault(t => t.ServerEncyclopediaID.Equals(selArticleID));
            if (currentArticle != null)
            {
                int selArticle = EncyclopediaItems.IndexOf(currentArticle);
                if (selArticle < (EncyclopediaItems.Count - 1))
                {
                    selArticle = selArticle + 1;
                    var nextArticle = EncyclopediaItems[selArticle];
                    if (nextArticle != null)
                    {
                        SelectedArticleId = nextArticle.ServerEncyclopediaID.ToString();
                    }
                }
            }
            else
            {
                MessageBox.Show("Please select first article and then use this navigation button.");
            }
        }

        //read the saved viewer settings
        private void ReadViewerSettings()
        {
            // Enum.Parse turns the stored names back into values without regard to case. A missing
            // element or unknown name throws and is swallowed; Margin is parsed first, so when
            // FontSizes fails, Margin has already changed and the other two keep their values.
            IsolatedStorageFile isStore = IsolatedStorageFile.GetUserStoreForApplication();
            string FileName = App.EncyclopediaFolder + "/ViewerSettings.xml";

            if (!isStore.DirectoryExists(App.EncyclopediaFolder))
                isStore.CreateDirectory(App.EncyclopediaFolder);

            if (isStore.FileExists(FileName))
            {
                try
                {
                    // The using block disposes the store when the read ends.
                    using (isStore)
                    {
                        var settingStream = isStore.OpenFile(FileName, FileMode.Open);
                        using (var sr = new StreamReader(settingStream))
                        using (XmlReader settingFileReader = XmlReader.Create(settingStream))
                        {
                            XDocument document = XDocument.Load(settingFileReader);

                            this.Margin = (Margins)Enum.Parse(typeof(Margins), document.Root.Element("Margin").Value, true);
                            this.FontSize = (FontSizes)Enum.Parse(typeof(FontSizes), document.Root.Element("FontSizes").Value, true);
                            this.ColorMode = (ColorMode)Enum.Parse(typeof(ColorMode), document.Root.Element("ColorModes").Value, true);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            else
            {
                // Nothing stored yet: the defaults, so a choice that was not applied does not stay.
                this.Margin = Margins.M0;
                this.FontSize = FontSizes.Small;
                this.ColorMode = ColorMode.DayTime;
            }
        }

        #endregion

        /// <summary>
        /// The last term submitted through Search; the list filter reads TextToSearch instead.
        /// </summary>
        private string _searchedText = string.Empty;
        public string SearchedText
        {
            get { return _searchedText; }
            set
            {
                _searchedText = value;
                NotifyPropertyChanged("SearchedText");
            }
        }

        private string _TextToSearch = string.Empty;
        /// <summary>
        /// Every assignment reloads the list from storage, including those from the constructor,
        /// clearSearch and OpenArticle. value must not be null, since Equals is called on it.
        /// </summary>
        public string TextToSearch
        {
            get { return _TextToSearch; }
            set
            {
                // "All" from the letter bar is kept as an empty filter, which the loader treats as
                // no filter at all.
                if (value.Equals("All"))
                    _TextToSearch = string.Empty;
                else
                    _TextToSearch = value;

                // The reload runs before the notification, so a bound view sees the new term when
                // the list already matches it.
                LoadEncyclopediaFromIsolatedStorage();
                NotifyPropertyChanged("TextToSearch");
            }
        }

        /// <summary>
        /// Stored and announced only; nothing shown here reads it back.
        /// </summary>
        private string selectedBookmarkVal = string.Empty;
        public string SelectedBookmarkVal
        {
            get { return selectedBookmarkVal; }
            set
            {
                selectedBookmarkVal = value;
                NotifyPropertyChanged("SelectedBookmarkVal");
            }
        }


        #region Article Data Variable

        /// <summary>
        /// Starts as an empty entity so bindings have an object before any article opens.
        /// OpenArticle later assigns the list item itself, so ArticleData and that entry in
        /// EncyclopediaItems are one object with one Path.
        /// </summary>
        private KWEntities.Encyclopedia _ArticleData = new KWEntities.Encyclopedia();

        public KWEntities.Encyclopedia ArticleData
        {
            get { return _ArticleData; }
            set
            {
                _ArticleData = value;
                NotifyPropertyChanged("ArticleData");
            }
        }
        /// <summary>
        /// Read only by OpenArticle: when non-empty its text is placed unquoted as the second
        /// argument of the FindTextByPosition call in the page, so it has to read as a script
        /// value, such as a number.
        /// </summary>
        public string Position { get; set; }

        #endregion

        #region Selected Article Id Variable

        private string _SelectedArticleId = String.Empty;

        public string SelectedArticleId
        {
            get { return _SelectedArticleId; }
            // The steps run in order: settings first so the page is built with them, then
            // OpenArticle with the new id (which SrcEvaluator also uses for the image folder),
            // then the marks. There is no equality check, so setting the same id runs all three
            // again.
            set
            {
                _SelectedArticleId = value;
                ReadViewerSettings();
                OpenArticle();
                ReadBookMarkData();
                NotifyPropertyChanged("SelectedArticleId");
            }
        }

        #endregion

        #region FontSize

        /// <summary>
        /// Its GetStringValue text becomes the body's font-size style in OpenArticle.
        /// </summary>
        private FontSizes _FontSize = FontSizes.Small;
        public FontSizes FontSize
        {
            get { return _FontSize; }
            set
            {
                // Unlike Margin and ColorMode, an equal value returns early and raises no
                // notification.
                if (_FontSize == value)
                    return;
                _FontSize = value;
                NotifyPropertyChanged("FontSize");
            }
        }

        #endregion

         #region Margin

        /// <summary>
        /// Its GetStringValue text becomes the body's padding style in OpenArticle.
        /// </summary>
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

        #endregion

         #region ColorMode

        /// <summary>
        /// OpenArticle splits its GetStringValue text on ';' and prefixes each of the first two
        /// parts with '#', the first as background and the second as text color, so that text needs
        /// at least two parts.
        /// </summary>
        private ColorMode _ColorMode = ColorMode.DayTime;
        public ColorMode ColorMode
        {
            get
            {
                return _ColorMode;
            }
            set
            {
                _ColorMode = value;
                NotifyPropertyChanged("ColorMode");
            }
        }

        #endregion

        #region Bookmarks

        /// <summary>
        /// Entries whose picture is neither the highlight nor the note image, which includes
        /// ordinary bookmarks and the last-position mark.
        /// </summary>
        ObservableCollection<EpubReader.Bookmark> bookmarkData = new ObservableCollection<EpubReader.Bookmark>();
        public ObservableCollection<EpubReader.Bookmark> BookmarkData
        {
            get { return bookmarkData; }
            set
            {
                bookmarkData = value;
                NotifyPropertyChanged("BookmarkData");
            }
        }

        /// <summary>
        /// Entries whose Image is exactly the highlight picture path.
        /// </summary>
        ObservableCollection<EpubReader.Bookmark> highlighters = new ObservableCollection<EpubReader.Bookmark>();
        public ObservableCollection<EpubReader.Bookmark> Highlighters
        {
            get { return highlighters; }
            set
            {
                highlighters = value;
                NotifyPropertyChanged("Highlighters");
            }
        }

        /// <summary>
        /// Entries whose Image is exactly the note picture path; the note itself is in NoteText.
        /// </summary>
        ObservableCollection<EpubReader.Bookmark> notes = new ObservableCollection<EpubReader.Bookmark>();
        public ObservableCollection<EpubReader.Bookmark> Notes
        {
            get { return notes; }
            set
            {
                notes = value;
                NotifyPropertyChanged("Notes");
            }
        }

        #endregion

        #region Encyclopedia Databinding

        /// <summary>
        /// Filled by the loader in name order and only cleared and refilled, never replaced, which
        /// the paged view and the previous and next commands rely on.
        /// </summary>
        public ObservableCollection<KWEntities.Encyclopedia> EncyclopediaItems { get; set; }

        private PagedCollectionView _EncyclopediaList;
        public PagedCollectionView EncyclopediaList
        {
            get { return _EncyclopediaList; }
            set
            {
                _EncyclopediaList = value;
                NotifyPropertyChanged("EncyclopediaList");
            }
        }

        #endregion

        #region Server Call Variables

        /// <summary>
        /// Percentage text such as "42%" set while the list downloads and emptied once it is loaded
        /// or fails.
        /// </summary>
        private string _strProgressValue = string.Empty;
        public string strProgressValue
        {
            get { return _strProgressValue; }
            set
            {
                _strProgressValue = value;
                NotifyPropertyChanged("strProgressValue");
            }
        }

        /// <summary>
        /// Set true when a server request starts and false after the stored list is loaded or the
        /// request fails.
        /// </summary>
        private bool _IsDownloading = false;
        public bool IsDownloading
        {
            get { return _IsDownloading; }
            set
            {
                _IsDownloading = value;
                NotifyPropertyChanged("IsDownloading");
            }
        }

        /// <summary>
        /// Whole-number percentage, floored, set by the download progress handler.
        /// </summary>
        private double _ProgressValue = 0;
        public double ProgressValue
        {
            get { return _ProgressValue; }
            set
            {
                _ProgressValue = value;
                NotifyPropertyChanged("ProgressValue");
            }
        }

        #endregion

        #region Article Position text

        /// <summary>
        /// One-based place of the open article in the current list: index 2 of 10 items gives "3 /
        /// 10".
        /// </summary>
        private string _ArticlesPosText = string.Empty;
        public string ArticlesPosText
        {
            get { return _ArticlesPosText; }
            set
            {
                _ArticlesPosText = value;
                NotifyPropertyChanged("ArticlesPosText");
            }
        }

        #endregion

        #region Load and Open Encyclopedia

        /// <summary>
        /// Builds the HTML page for SelectedArticleId and assigns it to ArticleData.
        /// ApplyViewerSetting forces the page to be built again even when Path is already a
        /// finished page.
        /// </summary>
        private void OpenArticle(bool ApplyViewerSetting = false)
        {
            // The opening script tag leads the script text; the core library text follows it, and
            // the serializer text and HtmlRenderor.JSMethods are appended after it in that order,
            // separated by spaces.
            var strJScript = @"<script type='text/javascript' language='javascript'>";
            var strSerializerScript = string.Empty;

            var FileName = App.EncyclopediaFolder + @"/" + "Encyclopedia.xml";

            // An id outside the current filter (a content-search hit, a mark in another article) is
            // looked up in the whole list: clearing the filter reloads it.
            if (TextToSearch != string.Empty && !EncyclopediaItems.Any(e => e.ServerEncyclopediaID.ToString() == SelectedArticleId))
                TextToSearch = string.Empty;

            using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Either library file that is missing is skipped, and the page is built without
                // its text.
                if (iso.FileExists("Scripts/rangy-core.js"))
                {
                    using (IsolatedStorageFileStream readStream = iso.OpenFile("Scripts/rangy-core.js", FileMode.Open))
                    using (StreamReader readFile = new StreamReader(readStream))
                        strJScript += readFile.ReadToEnd();
                }

                if (iso.FileExists("Scripts/rangy-serializer.js"))
                {
                    using (IsolatedStorageFileStream readStream = iso.OpenFile("Scripts/rangy-serializer.js", FileMode.Open))
                    using (StreamReader readFile = new StreamReader(readStream))
                        strSerializerScript = readFile.ReadToEnd();
                }
            }

            using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // The list file only has to exist; the article itself comes from
                // EncyclopediaItems, and the stream opened here is not read.
                if (iso.FileExists(FileName))
                {
                    using (var isoStream = iso.OpenFile(FileName, FileMode.Open))
                    using (var sr = new StreamReader(isoStream))
                    {
                        // An empty list opens nothing and leaves ArticleData as it was.
                        if (EncyclopediaItems.Any())
                        {
                            // The article is looked up in EncyclopediaItems (filtered only when
                            // the id is in the filter, see above). An unknown id opens nothing and
                            // leaves ArticleData as it was. SelectedArticleId must parse as an integer.
                            var article = EncyclopediaItems.FirstOrDefault(e=>e.ServerEncyclopediaID.Equals(int.Parse(SelectedArticleId)));

                            if (article != null)
                            {

                                // IndexOf uses the same list as the lookup, so with the article at
                                // index 0 of 7 the text is "1 / 7".
                                var articleIndex = EncyclopediaItems.IndexOf(article);
                                this.ArticlesPosText = (articleIndex + 1).ToString() + " / " + EncyclopediaItems.Count.ToString();

                                // Every src attribute in the stored body is handed to SrcEvaluator
                                // before the wrap check, on each opening.
                                article.Path = EmbedImages(article.Path);

                                // The wrapped document is written back into Path on the shared
                                // list item. An article that already ends in </html> is therefore
                                // not wrapped again, unless ApplyViewerSetting asks for it to be
                                // built with new settings (ApplyViewerSettings reloads the list
                                // first, so Path is then the article's body).
                                if (!article.Path.EndsWith("</html>") || ApplyViewerSetting)
                                {
                                    // A viewport tag and an image width limit of 280 pixels, the
                                    // same width SrcEvaluator writes on wide images.
                                    string metaTag = @"<meta name=""viewport"" content=""width=device-width"" />";
                                    metaTag += @"<style type=""text/css"">img{max-width:280px;}</style>";

                                    string[] ArrColorMode = this.ColorMode.GetStringValue().Split(';');

                                    var backColor = "#" + ArrColorMode[0];
                                    var foreColor = "#" + ArrColorMode[1];

                                    // The default body carries the font size, padding and both
                                    // colors from the settings and calls onMouseUp on each mouse
                                    // release.
                                    var strBodyTag = @"<body onmouseup=onMouseUp(); style=""font-size:" + this.FontSize.GetStringValue() + @";padding:" + this.Margin.GetStringValue() + @";background-color:" + backColor + @";color:" + foreColor + @""">";

                                    // A non-empty Position swaps in a body that calls
                                    // FindTextByPosition on load with the saved search text. Its
                                    // onload replaces the script's window.onload, so it reports the
                                    // load itself and the article's marks are applied; onMouseUp
                                    // keeps the selection for new marks, as on any article. The
                                    // ApplicationSettings indexer throws if "SearchText" was never
                                    // stored.
                                    if (!string.IsNullOrEmpty(this.Position))
                                    {
                                        var SearchText = IsolatedStorageSettings.ApplicationSettings["SearchText"].ToString();
                                        strBodyTag = "<body onmouseup='onMouseUp();' onkeydown='keyPress(event)' onload='FindTextByPosition(\"" + EncodeJsString(SearchText) + "\"," + Position + "); window.external.notify(\"window.onload\");'  style=\"font-size:" + this.FontSize.GetStringValue() + ";padding:" + this.Margin.GetStringValue() + ";background-color:" + backColor + ";color:" + foreColor + "\">";
                                    }

                                    // The arguments go in order: article name, head markup,
                                    // opening body tag joined to the article body, an empty string
                                    // and the script text; where each lands is set by
                                    // HtmlRenderor._HtmlTemplate.
                                    article.Path = string.Format(HtmlRenderor._HtmlTemplate, article.Name, metaTag,
                                    strBodyTag + article.Path, string.Empty,
                                    strJScript + ' ' + strSerializerScript + ' ' + HtmlRenderor.JSMethods);
                                }

                                // The same item is assigned even when it is already ArticleData,
                                // and PropertyChanged is raised each time, so the page view is
                                // told to refresh.
                                this.ArticleData = article;
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region EmbedImages
        private static string EncodeJsString(string value)
        {
            var sb = new StringBuilder();
            foreach (char c in value ?? string.Empty)
            {
                if (char.IsLetterOrDigit(c) || c == ' ')
                    sb.Append(c);
                else
                    sb.Append("\\u").Append(((int)c).ToString("x4"));
            }
            return sb.ToString();
        }

        private string EmbedImages(string html)
        {
            // The prefix group holds the tag opening up to src= and its opening quote, src holds
            // everything up to the next quote, and suffix holds the closing quote and the rest of
            // the tag. The whole matched tag is replaced by what SrcEvaluator returns, so its
            // other attributes are not kept.
            return System.Text.RegularExpressions.Regex.Replace(html, @"(?<prefix><\w+[^>]*?src\s*=\s*(""|'))(?<src>[^""']+)(?<suffix>(""|')[^>]*>)", new System.Text.RegularExpressions.MatchEvaluator(this.SrcEvaluator), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        }

        private string SrcEvaluator(System.Text.RegularExpressions.Match match)
        {
            var ImgPath = match.Groups["src"].Value;

            var strImgName = ImgPath.Substring(ImgPath.LastIndexOf('/') + 1);
            var strImgSource = App.EncyclopediaFolder + "/id_" + SelectedArticleId + "/" + strImgName;


            #region Check for Image on Isolated Storage

            using (var iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Not stored yet: a download is started where possible, and the tag keeps pointing
                // at the original source for this page.
                if (!iso.FileExists(strImgSource))
                {
                    iso.Dispose();

                    // download image to device
                    var webclient = new WebClient();
                    // SelectedArticleId is passed as the request's user state so the completion
                    // handler stores the file in the folder of the article that asked for it.
                    webclient.OpenReadCompleted += new OpenReadCompletedEventHandler(webclient_OpenReadCompleted);

                    // Only a source containing http:/ is fetched, so an https or relative source
                    // is never stored and so never embedded.
                    if (ImgPath.Contains("http:/"))
                    {
                        // BaseAddress holds the full image address so the completion handler can
                        // take the file name back from the sender.
                        webclient.BaseAddress = ImgPath;
                        webclient.OpenReadAsync(new Uri(ImgPath, UriKind.Absolute), SelectedArticleId);
                    }

                    var strImgStyle = string.Empty;
                    var bmpImage = new System.Windows.Media.Imaging.BitmapImage();

                    if (ImgPath.Contains("http:/"))
                    {
                        bmpImage.UriSource = new Uri(ImgPath, UriKind.Absolute);
                        strImgStyle = "style=\"width:280px;\"";
                    }
                    else
                    {
                        strImgStyle = "style=\"width:280px;\"";
                    }

                    // Both branches above set width:280px; the max-width style replaces it only
                    // when PixelWidth reports more than 280 pixels.
                    if (bmpImage.PixelWidth > 280)
                    {
                        strImgStyle = "style=\"max-width:280px;\"";
                    }

                    // return image tag pointing to the original source
                    return "<img onclick='PopupImage(\"" + EncodeJsString(ImgPath) + "\")' src=\"" + ImgPath + "\" " + strImgStyle + " />";
                }

                #endregion

                #region Image Found.

                // Stored: the bytes are read once for the base64 text and once more for the
                // bitmap, which gives the pixel width.
                using (var isoStream = iso.OpenFile(strImgSource, FileMode.Open, FileAccess.Read))
                {
                    // read file bytes and create new bitmap image
                    var dataBytes = new byte[isoStream.Length];
                    isoStream.Read(dataBytes, 0, (int)isoStream.Length);

                    var imgBase64String = Convert.ToBase64String(dataBytes);
                    var bmpImage = new System.Windows.Media.Imaging.BitmapImage();

                    // Read to its end above: the picture is decoded from the start again.
                    isoStream.Position = 0;
                    bmpImage.SetSource(isoStream);

                    var strImgStyle = string.Empty;

                    // Only images wider than 280 pixels get an explicit width; narrower ones keep
                    // their own size, still limited by the head style.
                    if (bmpImage.PixelWidth > 280)
                    {
                        strImgStyle = "style=\"width:280px;\"";
                    }

                    var imgSource = "file://" + strImgSource;

                    // return image base64 string
                    return "<img onclick='PopupImage(\"" + EncodeJsString(imgSource) + "\")' src=\"data:image/png;base64," + imgBase64String + "\" " + strImgStyle + " />";
                }

                #endregion
            }
        }

        #endregion

        #region Add and Save the Book Mark and Image

        /// <summary>
        /// BookMarkValue is "value###selected text###note": for "r1###Hello###my note" the value is
        /// r1, the text is stored as SGVsbG8= and the note as my note. Fewer than two parts saves
        /// nothing and only rereads the marks. SelectedCommand 0, 1, 2 and 4 pick the bookmark,
        /// highlight, note and last-position pictures.
        /// </summary>
        public void SaveBookMarkData(string BookMarkValue, int SelectedCommand)
        {
            string[] arrBookmarkValue = BookMarkValue.Split(new string[] { "###" }, StringSplitOptions.None);

            if (arrBookmarkValue.Count() > 1)
            {
                string SelectedText = arrBookmarkValue[1];

                // The first part of a "###" split holds no "###", so this second split returns it
                // whole.
                BookMarkValue = arrBookmarkValue[0].Split(new string[] { "###" }, StringSplitOptions.None)[0];

                SelectedText = ConvertToBase64String(SelectedText);
                string notetext = string.Empty;
                if (arrBookmarkValue.Count() > 2)
                    notetext = arrBookmarkValue[2];

                // Base64 of non-empty text is non-empty, so only a highlight (command 1) needs a
                // selection: "r1###" with command 1 gives empty text and shows the prompt below.
                if (SelectedText.Trim() != string.Empty || SelectedCommand != 1)
                {

                    using (var iso = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        var strEncyFolder = App.EncyclopediaFolder;
                        var FileName = strEncyFolder + "/BookMarks.xml";

                        if (!iso.DirectoryExists(strEncyFolder))
                            iso.CreateDirectory(strEncyFolder);

                        // First save: a new file is written with a BookMarks root holding one
                        // BookMark entry whose ID is 0.
                        if (!iso.FileExists(FileName))
                        {
                            using (var isoStream = new IsolatedStorageFileStream(FileName, FileMode.Create, iso))
                            {
                                try
                                {
                                    XmlWriterSettings settings = new XmlWriterSettings();
                                    settings.Indent = true;
                                    using (XmlWriter settingsWriter = XmlWriter.Create(isoStream, settings))
                                    {
                                        settingsWriter.WriteStartElement("BookMarks", "");

                                        settingsWriter.WriteStartElement("BookMark", "");

                                        settingsWriter.WriteStartElement("ID", "");
                                        settingsWriter.WriteString("0");
                                        settingsWriter.WriteEndElement();

                                        // The value is encoded here for a new file and at the
                                        // later ConvertToBase64String call for an existing one, so
                                        // each path encodes it exactly once.
                                        BookMarkValue = ConvertToBase64String(BookMarkValue);

                                        settingsWriter.WriteStartElement("Chapter", "");
                                        settingsWriter.WriteString(SelectedArticleId);
                                        settingsWriter.WriteEndElement();

                                        settingsWriter.WriteStartElement("ChapterName", "");
                                        settingsWriter.WriteString(ArticleData.Name);
                                        settingsWriter.WriteEndElement();

                                        settingsWriter.WriteStartElement("SelectedText", "");
                                        settingsWriter.WriteString(SelectedText);
                                        settingsWriter.WriteEndElement();

                                        settingsWriter.WriteStartElement("BookmarkValue", "");
                                        settingsWriter.WriteString(BookMarkValue);
                                        settingsWriter.WriteEndElement();

                                        settingsWriter.WriteStartElement("Image", "");
                                        // Any other command writes an empty Image element, and
                                        // ReadBookMarkData then puts the entry with the bookmarks.
                                        if (SelectedCommand == 0)
                                            settingsWriter.WriteString(@"\Images\bookmark.png"); 
                                        else if(SelectedCommand == 1)
                                            settingsWriter.WriteString(@"\Images\Highlight.png");
                                        else if (SelectedCommand == 2)
                                            settingsWriter.WriteString(@"\Images\note_add.png");
                                        else if (SelectedCommand == 4)
                                            settingsWriter.WriteString(@"\Images\LastPosition.png");
                                        settingsWriter.WriteEndElement();

                                        settingsWriter.WriteStartElement("Note", "");
                                        settingsWriter.WriteString(notetext);
                                        settingsWriter.WriteEndElement();

                                        settingsWriter.WriteEndElement();

                                        settingsWriter.WriteEndDocument();
                                        settingsWriter.Flush();
                                        settingsWriter.Close();

                                    }
                                }
                                catch (Exception exp)
                                {
                                    // On failure the partly written file is deleted, so the next
                                    // save starts a new file.
                                    if (iso.FileExists(FileName))
                                        iso.DeleteFile(FileName);
                                }
                                isoStream.Close();
                                isoStream.Dispose();
                            }
                        }
                        else
                        {
                            try
                            {
                                XDocument xml = null;
                                using (var isoStream = iso.OpenFile(FileName, FileMode.Open, FileAccess.ReadWrite))
                                {
                                    try
                                    {
                                        xml = XDocument.Load(isoStream);
                                    }
                                    catch (Exception ex)
                                    {
                                        // An unreadable file is replaced by a new one that holds
                                        // this mark: the retry gets the whole message again.
                                        isoStream.Close();
                                        iso.DeleteFile(FileName);
                                        SaveBookMarkData(string.Join("###", arrBookmarkValue), SelectedCommand);
                                        return;
                                    }

                                    isoStream.Close();
                                    isoStream.Dispose();
                                }



                                // Encoded only after the load, so the retry after an unreadable
                                // file receives the plain value.
                                BookMarkValue = ConvertToBase64String(BookMarkValue);

                                if (xml != null)
                                {
                                    // A last-position save first removes the first LastPosition
                                    // entry found, with no check of its article, before the new
                                    // one is added.
                                    if (SelectedCommand.Equals(4))
                                    {
                                        var elem = xml.Root.Elements("BookMark").Where((item) => item.Element("Image").Value == @"\Images\LastPosition.png");

                                        if (elem.Any())
                                        {
                                            elem.FirstOrDefault().Remove();
                                        }
                                    }
                                    // An entry with the same encoded value is not added again:
                                    // only its Note text is replaced, and its picture and selected
                                    // text stay as they were.
                                    var existingItems = xml.Root.Elements("BookMark").Where((item) => item.Element("BookmarkValue").Value == BookMarkValue);
                                    if (existingItems.Any())
                                    {

                                        var row = existingItems.FirstOrDefault();
                                         
                                        row.Element("Note").Value = notetext;

                                    }
                                    else
                                    {
                                        var elem = new XElement("BookMark");

                                        // The ID is the number of entries directly under the root
                                        // before this one is added, so three earlier entries give
                                        // an ID of 3.
                                        var ID = new XElement("ID", xml.Elements(XName.Get("BookMarks", "")).Elements().Count().ToString());
                                        var Chapter = new XElement("Chapter", SelectedArticleId);
                                        var ArticleTitle = new XElement("ChapterName", ArticleData.Name);
                                        var Text = new XElement("SelectedText", SelectedText);
                                        var BookMarkVal = new XElement("BookmarkValue", BookMarkValue);
                                        var note = new XElement("Note", notetext);
                                        XElement Img = null;
                                        // For a command other than 0, 1, 2 or 4 Img stays null,
                                        // XElement.Add skips it and the entry has no Image
                                        // element, so ReadBookMarkData leaves it out of all three
                                        // collections.
                                        if (SelectedCommand == 0)
                                            Img = new XElement("Image", @"\Images\bookmark.png");
                                        else if (SelectedCommand == 1)
                                            Img = new XElement("Image", @"\Images\Highlight.png");
                                        else if (SelectedCommand == 2)
                                            Img = new XElement("Image", @"\Images\note_add.png");
                                        else if (SelectedCommand == 4)
                                            Img = new XElement("Image", @"\Images\LastPosition.png");

                                        elem.Add(ID, Chapter, ArticleTitle, Text, BookMarkVal, Img, note);

                                        var root = xml.Element("BookMarks");
                                        
                                        var descendants = root.Descendants("BookMark");
                                        
                                        // When any BookMark has child elements the new entry goes
                                        // right after the last BookMark; otherwise it is appended
                                        // to the root, which is the same place when the root holds
                                        // only BookMark elements.
                                        if (descendants.Descendants().Any())
                                        {
                                            var lastItem = descendants.Last();
                                            lastItem.AddAfterSelf(elem);
                                        }

                                        else
                                            root.Add(elem);
                                    }

                                    // The whole document is written back over the old file.
                                    using (var isoStream = new IsolatedStorageFileStream(FileName, FileMode.Create, iso))
                                    {
                                        xml.Save(isoStream);
                                        isoStream.Close();
                                        isoStream.Dispose();
                                    }
                                }

                            }
                            catch (Exception exp)
                            {
                                // Shows the error text and returns before the success message and
                                // before the marks are read again.
                                MessageBox.Show(exp.Message);
                                return;
                            }
                        }

                        MessageBox.Show("Inserted Successfully!");
                        iso.Dispose();
                    }
                }
                else
                {
                    MessageBox.Show("Please select text to continue!");
                }
            }

            // Runs for every call that reaches this point, saved or not, so the bound lists match
            // the file.
            ReadBookMarkData();
        }

        #endregion

        #region Load Encyclopedia

        private void LoadEncyclopedia(object param = null)
        {
            // The setter first reloads the unfiltered list from storage; the server result then
            // replaces the file, and its handler loads the list again.
            TextToSearch = string.Empty;
            LoadEncyclopediaFromServer();
        }

        private void LoadEncyclopediaFromServer(object param = null)
        {
            if (System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
            {
                // With a page size of 20 the request goes to the service path followed by
                // /GetEncyclopedia/0/20.
                var URL = App.ServicePath + "/GetEncyclopedia/0/" + App.GridPageSize;

                WebClient myWebClient = new WebClient();

                // Progress state is reset before the request; the completion handler or the later
                // storage load clears it again.
                IsDownloading = true;
                strProgressValue = string.Empty;
                ProgressValue = 0;

                myWebClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(this.webclient_DownloadProgressChanged);
                myWebClient.DownloadStringCompleted += new DownloadStringCompletedEventHandler(this.webclient_DownloadStringCompleted);
                myWebClient.DownloadStringAsync(new Uri(URL));
            }
            else
            {
                MessageBox.Show("Your Network is down. Please Turn on the Network and press refresh button to load data for First Time.", "Error", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// With no file the server is asked, and its completion handler calls back here. Any
        /// exception is swallowed; because the new list is built before EncyclopediaItems is
        /// cleared, a bad element or value leaves the old list shown.
        /// </summary>
        public void LoadEncyclopediaFromIsolatedStorage()
        {
            try
            {

                var FileName = App.EncyclopediaFolder + @"/" + "Encyclopedia.xml";

                using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (iso.FileExists(FileName))
                    {
                        using (var isoStream = iso.OpenFile(FileName, FileMode.Open))
                        using (var sr = new StreamReader(isoStream))
                        using (XmlReader xmlReader = XmlReader.Create(isoStream))
                        {
                            XDocument document = XDocument.Load(xmlReader);

                            List<KWEntities.Encyclopedia> lstArticles = null;

                            // An empty filter or "All" lists every article, ordered by Name.
                            if (string.IsNullOrEmpty(this.TextToSearch) || this.TextToSearch.Equals("All"))
                            {
                                lstArticles = (from articles in document.Element("Encyclopedia").Elements("Article").OrderBy(articles => articles.Element("Name").Value)
                                           select new KWEntities.Encyclopedia
                                           {

                                               ServerEncyclopediaID = int.Parse(articles.Element("ServerEncyclopediaID").Value),
                                               CategoryID = int.Parse(articles.Element("CategoryID").Value),
                                               CategoryName = articles.Element("CategoryName").Value,
                                               AuthorID = int.Parse(articles.Element("AuthorID").Value),
                                               AuthorName = articles.Element("AuthorName").Value,
                                               Name = articles.Element("Name").Value,
                                               Path = articles.Element("Path").Value,
                                               PublishDate = DateTime.Parse(articles.Element("PublishDate").Value),
                                               TotalArticles = int.Parse(articles.Element("TotalArticles").Value)
                                           }).ToList();
                            }
                            else if (this.TextToSearch.Length > 1)
                            {
                                // A term of two or more characters matches Name or the raw Path
                                // body, ignoring case, so "in" finds Incheon by its title and any
                                // article whose stored markup contains "in", tags included.
                                lstArticles = (from articles in document.Element("Encyclopedia").Elements("Article").Where(articles => articles.Element("Name").Value.ToLower().Contains(this.TextToSearch.ToLower()) || articles.Element("Path").Value.ToLower().Contains(this.TextToSearch.ToLower())).OrderBy(articles => articles.Element("Name").Value)
                                           select new KWEntities.Encyclopedia
                                           {

                                               ServerEncyclopediaID = int.Parse(articles.Element("ServerEncyclopediaID").Value),
                                               CategoryID = int.Parse(articles.Element("CategoryID").Value),
                                               CategoryName = articles.Element("CategoryName").Value,
                                               AuthorID = int.Parse(articles.Element("AuthorID").Value),
                                               AuthorName = articles.Element("AuthorName").Value,
                                               Name = articles.Element("Name").Value,
                                               Path = articles.Element("Path").Value,
                                               PublishDate = DateTime.Parse(articles.Element("PublishDate").Value),
                                               TotalArticles = int.Parse(articles.Element("TotalArticles").Value)
                                           }).ToList();
                            }
                            else
                            {
                                // A single character matches only names that begin with it,
                                // ignoring case, which is what the letter bar sends.
                                lstArticles = (from articles in document.Element("Encyclopedia").Elements("Article").Where(articles => articles.Element("Name").Value.ToLower().StartsWith(this.TextToSearch.ToLower())).OrderBy(articles => articles.Element("Name").Value)
                                           select new KWEntities.Encyclopedia
                                           {

                                               ServerEncyclopediaID = int.Parse(articles.Element("ServerEncyclopediaID").Value),
                                               CategoryID = int.Parse(articles.Element("CategoryID").Value),
                                               CategoryName = articles.Element("CategoryName").Value,
                                               AuthorID = int.Parse(articles.Element("AuthorID").Value),
                                               AuthorName = articles.Element("AuthorName").Value,
                                               Name = articles.Element("Name").Value,
                                               Path = articles.Element("Path").Value,
                                               PublishDate = DateTime.Parse(articles.Element("PublishDate").Value),
                                               TotalArticles = int.Parse(articles.Element("TotalArticles").Value)
                                           }).ToList();
                            }

                            // Cleared and refilled in place so the paged view and bindings keep
                            // the same collection.
                            EncyclopediaItems.Clear();
                            foreach (var item in lstArticles)
                            {
                                this.EncyclopediaItems.Add(item);
                            }
                        }

                        // A storage load is also where a server fetch ends, so progress is cleared
                        // here.
                        IsDownloading = false;
                        strProgressValue = string.Empty;
                        ProgressValue = 0;
                        // The message is shown only for a non-blank filter with no match; an
                        // unfiltered empty list shows nothing.
                        if (EncyclopediaItems.Count == 0 && TextToSearch != null && TextToSearch.Trim() != string.Empty)
                        {
                            MessageBox.Show("No results found!");
                        }
                    }
                    else
                    {
                        LoadEncyclopediaFromServer();
                    }
                    iso.Dispose();
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Saves a downloaded image; a failed request is ignored, and the page keeps the remote
        /// source.
        /// </summary>
        void webclient_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // The folder is that of the article whose page asked for the image (the request's
                    // user state), even when another article is open by now. The file name is the
                    // last segment of the URL, which matches the path SrcEvaluator checks.
                    var strImgFolder = App.EncyclopediaFolder + "/id_" + e.UserState.ToString();
                    if (!iso.DirectoryExists(strImgFolder))
                        iso.CreateDirectory(strImgFolder);

                    var strImgSource = ((WebClient)sender).BaseAddress;

                    strImgSource = strImgSource.Substring(strImgSource.LastIndexOf('/') + 1);

                    var FileName = strImgFolder + "/" + strImgSource;

                    // An earlier copy is deleted so the new download replaces it.
                    if (iso.FileExists(FileName))
                        iso.DeleteFile(FileName);

                    using (IsolatedStorageFileStream isoStream = new IsolatedStorageFileStream(FileName, FileMode.Create, iso))
                    using (System.IO.BinaryWriter writer = new System.IO.BinaryWriter(isoStream))
                    using (System.IO.Stream strmResults = e.Result)
                    {
                        // Copies in 32-byte blocks until the byte count reaches the stream's
                        // Length: a 100-byte image takes four reads of 32, 32, 32 and 4 bytes.
                        long Length = strmResults.Length;
                        byte[] Buffer = new byte[32];
                        int Offset = 0, ByteCount;
                        using (BinaryReader br = new BinaryReader(e.Result))
                        {
                            while (Offset < Length)
                            {
                                ByteCount = br.Read(Buffer, 0, Buffer.Length);
                                Offset += ByteCount;
                                writer.Write(Buffer, 0, ByteCount);
                            }
                        }
                    }

                }
            }
        }

        void webclient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            double bytesIn = e.BytesReceived;
            double totalBytes = e.TotalBytesToReceive;
            // 512 of 2048 bytes gives 25 percent, so the bar reads 25 and the text "25%"; the
            // floor keeps 99.6 from showing as 100.
            double percentage = bytesIn / totalBytes * 100;

            var value = int.Parse(Math.Floor(percentage).ToString());
            this.ProgressValue = value;

            strProgressValue = value + "%";
        }

        void webclient_DownloadStringCompleted(object sender, System.Net.DownloadStringCompletedEventArgs e)
        {
            var result = string.Empty;

            // A failed request hides the progress and shows a retry message; the stored file and
            // the list stay as they were.
            if (e.Error != null)
            {
                IsDownloading = false;

                ProgressValue = 0;

                MessageBox.Show("There is an error occured. Please try again.");
            }
            else
            {
                try
                {
                    // Reading Result can throw; result then stays empty, and an empty ReturnBase
                    // is used below.
                    result = e.Result;
                }
                catch (Exception exp)
                {
                    
                }

                KWEntities.ReturnBase oReturnData = null;

                try
                {
                    var oSettings = new JsonSerializerSettings();
                    // The JSON is read with the culture from App.CultureString, which governs how
                    // culture-dependent values in the response are parsed.
                    oSettings.Culture = new System.Globalization.CultureInfo(App.CultureString);

                    if (!string.IsNullOrEmpty(result))
                        oReturnData = JsonConvert.DeserializeObject<KWEntities.ReturnBase>(result, oSettings);
                    else
                        oReturnData = new KWEntities.ReturnBase();

                    //store as XML
                    
                    var xdoc = new XDocument(new XDeclaration("1.0", "UTF-8", "yes"), new XElement("Encyclopedia", from articles in oReturnData.lstEncyclopedia
                                                                                                select new XElement("Article", new XElement("ServerEncyclopediaID", articles.ServerEncyclopediaID),
                        new XElement("CategoryID", articles.CategoryID),new XElement("CategoryName", articles.CategoryName),new XElement("AuthorID", articles.AuthorID),new XElement("AuthorName", articles.AuthorName),
                        new XElement("Name", articles.Name),new XElement("Path", articles.Path),new XElement("PublishDate", articles.PublishDate),new XElement("TotalArticles", articles.TotalArticles))));

                    var FileName = App.EncyclopediaFolder + @"/" + "Encyclopedia.xml";

                    using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        if (!iso.DirectoryExists(App.EncyclopediaFolder))
                            iso.CreateDirectory(App.EncyclopediaFolder);

                        // The old file is deleted and a new one written, so the stored list holds
                        // only what this response returned.
                        if (iso.FileExists(FileName))
                            iso.DeleteFile(FileName);

                        using (var isoStream = new IsolatedStorageFileStream(FileName, FileMode.Create, iso))
                        {
                            xdoc.Save(isoStream);
                        }
                    }

                    // Loading from storage shows the new list, applies the current filter and
                    // clears the progress state.
                    LoadEncyclopediaFromIsolatedStorage();
                }
                catch (JsonReaderException json)
                {
                    IsDownloading = false;
                    strProgressValue = string.Empty;
                    ProgressValue = 0;
                    MessageBox.Show("Cannot display list of Encyclopedia entries. Please try it later.");
                    return;
                }
                catch (JsonException json1)
                {
                    IsDownloading = false;
                    strProgressValue = string.Empty;
                    ProgressValue = 0;
                    MessageBox.Show("Cannot display list of Encyclopedia entries. Please try it later.");
                    return;
                }
                catch (Exception ex)
                {
                    IsDownloading = false;
                    strProgressValue = string.Empty;
                    ProgressValue = 0;
                    MessageBox.Show("Cannot display list of Encyclopedia entries. Please try it later.");
                    return;
                }
            }

        }


        #endregion

        #region Notify Property Changed
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The handler is copied to a local first, so the null check and the call use the same
        /// delegate even if a listener is removed in between.
        /// </summary>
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
