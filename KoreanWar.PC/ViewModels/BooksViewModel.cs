/*
 * Backs a book-library screen. It reads a catalogue of EBook entries from Ebooks.xml in isolated
 * storage, filters it by search text, and exposes the result as a PagedCollectionView, along with
 * progress values and downloading flags for binding. When the catalogue file is absent,
 * LoadBooksFromIsolatedStorage calls LoadBooksListFromServer, whose completion handler turns the
 * JSON reply into Ebooks.xml and reloads from it. DownloadBook saves the requested link under the
 * "FileName" setting and starts an async read. webclient_OpenReadCompleted takes that setting back
 * and either stores a PDF at the store root or puts an EPUB in its own folder with extracted cover
 * and table-of-contents files, which the search then uses. ViewBook and DeleteBook derive the same
 * storage paths from a book's link.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Input;
using System.IO.IsolatedStorage;
using System.Windows.Data;
using Newtonsoft.Json;
using KoreanWar.PC.Implements;
using KWEntities;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml.Linq;
using EpubReader;
using System.Xml;
using System.Windows.Browser;

namespace KoreanWar.PC.ViewModels
{
    /// <summary>
    /// View model bound by the books page; each public property setter raises PropertyChanged
    /// through NotifyPropertyChanged so bindings refresh.
    /// </summary>
    public class BooksViewModel : INotifyPropertyChanged
    {
        #region Property& Variables
        /// <summary>
        /// 209715200 bytes is 200 × 1024 × 1024. DownloadBook compares the store's free space
        /// against this and asks to raise the quota by the same amount.
        /// </summary>
        private const long _RequiredFreeSpace = 209715200L;
        /// <summary>
        /// Replaced with a new list by LoadBooksFromIsolatedStorage on every reload rather than
        /// edited in place, so BookList must be rebuilt after each replacement.
        /// </summary>
        private List<EBook> booksItems = new List<EBook>();
        public List<EBook> BooksItems
        {
            get { return booksItems; }
            set
            {
                booksItems = value;
                NotifyPropertyChanged("BooksItems");
            }
        }
        private string _CoverImage = string.Empty;
        public string CoverImage
        {
            get { return _CoverImage; }
            set
            {
                _CoverImage = value;
                NotifyPropertyChanged("CoverImage");
            }
        }
        /// <summary>
        /// Wraps BooksItems for paging. A plain List raises no collection-change events, so each
        /// time BooksItems is replaced a new PagedCollectionView is assigned here.
        /// </summary>
        private PagedCollectionView _bookList;
        public PagedCollectionView BookList
        {
            get { return _bookList; }
            set
            {
                _bookList = value;
                NotifyPropertyChanged("BookList");
            }
        }

        private int _SelectedPageIndex = -1;
        public int SelectedPageIndex
        {
            get { return _SelectedPageIndex; }
            set
            {
                _SelectedPageIndex = value;
                NotifyPropertyChanged("SelectedPageIndex");
            }
        }

        /// <summary>
        /// Whole percentage from 0 to 100, set by the progress handlers and the copy loops, and
        /// reset to 0 when a load or download ends.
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
        /// <summary>
        /// Same percentage as text, e.g. "42%". It is emptied when a download starts.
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
        /// Download paths set this and IsDownloading as opposites. Catalogue loading changes only
        /// IsDownloading.
        /// </summary>
        private bool _IsNotDownloading = true;
        public bool IsNotDownloading
        {
            get { return _IsNotDownloading; }
            set
            {
                _IsNotDownloading = value;
                NotifyPropertyChanged("IsNotDownloading");
            }
        }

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
        /// Each command is created in the constructor around a private handler; the handlers
        /// receive the command parameter as object.
        /// </summary>
        public ICommand GoBackCommand { get; set; }
        public ICommand DownloadBookCommand { get; set; }
        public ICommand ViewBookCommand { get; set; }
        public ICommand DeleteBookCommand { get; set; }
        public ICommand OnVisitWebsiteCommand { get; private set; }
        public ICommand SearchCommand { get; set; }
        public ICommand ClearCommand { get; set; }

        /// <summary>
        /// Runs LoadBooksListFromServer, which ignores its parameter and rebuilds Ebooks.xml from
        /// the service.
        /// </summary>
        public ICommand SyncBooksListCommand
        {
            get; set;
        }
        /// <summary>
        /// The same ApplicationSettings dictionary is used through other local names below, so the
        /// keys "FileName", "PDFFileName", "fileName", "BookSearchedText" and "BooksItems" all live
        /// in one store.
        /// </summary>
        private IsolatedStorageSettings userSettings = IsolatedStorageSettings.ApplicationSettings;
        #endregion
        #region Method
        /// <summary>
        /// LoadbooksData runs before the commands exist. When no catalogue is stored, it only
        /// starts an async server request, so the list stays empty until that request's handler
        /// reloads it.
        /// </summary>
        public BooksViewModel()
        {
            BooksItems = new List<EBook>();
            LoadbooksData();
            ProgressValue = 0;
            // Rebuilt over whatever BooksItems holds after the first load.
            BookList = new PagedCollectionView(BooksItems);
            strProgressValue = string.Empty;

            this.GoBackCommand = new DelegateCommand(this.GoBack);
            this.SearchCommand = new DelegateCommand(this.Search);
            this.ClearCommand = new DelegateCommand(this.clearSearch);
            this.DownloadBookCommand = new DelegateCommand(this.DownloadBook);
            this.ViewBookCommand = new DelegateCommand(this.ViewBook);
            this.DeleteBookCommand = new DelegateCommand(this.DeleteBook);
            this.OnVisitWebsiteCommand = new DelegateCommand(this.VisitWebsite);
            this.SyncBooksListCommand = new DelegateCommand(this.LoadBooksListFromServer);
        }
        private void GoBack(object param)
        {
        }
        private void VisitWebsite(object param = null)
        {
            App.Navigate("/Views/Website.xaml");
        }
        /// <summary>
        /// Ignores the parameter. The filter comes from the bound SearchedText, and reloading the
        /// catalogue applies it.
        /// </summary>
        private void Search(object param)
        {
            try
            {
                LoadbooksData();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
        }
        private void clearSearch(object param)
        {
            try
            {
                // Empty text sends LoadBooksFromIsolatedStorage down its unfiltered branch and
                // also keeps the "No results found!" message from showing.
                SearchedText = string.Empty;                
                Search(SearchedText);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
        }
        /// <summary>
        /// Downloads the book whose link is passed as param. The bytes are written to storage
        /// later, in webclient_OpenReadCompleted.
        /// </summary>
        private void DownloadBook(object param)
        {
            try
            {
                using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // For example, with 50 MB free the quota is raised to the current quota plus
                    // 200 MiB. Whatever IncreaseQuotaTo returns, the method goes on to the
                    // download below.
                    if (isoStore.AvailableFreeSpace < _RequiredFreeSpace)
                    {
                        if (isoStore.IncreaseQuotaTo(isoStore.Quota + _RequiredFreeSpace))
                        {
                        }
                        else
                        {
                        }
                    }
                }
            }
            catch (IsolatedStorageException e)
            {
                MessageBox.Show(e.Message);
            }
            // The completion handler reads this single key back and removes it. Each download
            // therefore relies on the key still holding its own link when it completes.
            if (param != null)
            {
                IsolatedStorageSettings isoSettings = IsolatedStorageSettings.ApplicationSettings;
                isoSettings["FileName"] = param;
                if (NetworkInterface.GetIsNetworkAvailable())
                {
                    WebClient webclient = new WebClient();
                    // The flags and progress are reset before the request, so the view shows a
                    // running download from 0%.
                    IsNotDownloading = false;
                    IsDownloading = true;
                    ProgressValue = 0;
                    strProgressValue = string.Empty;
                    string link = param.ToString();
                    // OpenReadAsync yields the whole response as e.Result in the completion
                    // handler. Progress events in the meantime update ProgressValue through
                    // DownloadProgressChanged.
                    webclient.OpenReadAsync(new Uri(link));
                    webclient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(DownloadProgressChanged);
                    webclient.OpenReadCompleted += new OpenReadCompletedEventHandler(webclient_OpenReadCompleted);
                }
                else
                {
                    MessageBox.Show("Cannot download book at this time. Please try it later.");
                }
            }
            else
            {
                MessageBox.Show("Your Network is down. Please Turn on the Network and press download button to download book.", "Error", MessageBoxButton.OK);
            }
        }
        /// <summary>
        /// Applies HttpUtility.HtmlEncode and then rewrites each resulting character. A character
        /// whose code is above 127 becomes a numeric reference such as "&amp;#233;", and a space
        /// becomes "%20". For example, "a b.pdf" becomes "a%20b.pdf", and "&amp;" first becomes
        /// "&amp;amp;". ViewBook uses this for PDF links on Mac OS X.
        /// </summary>
        public static string HtmlEncode(string text)
        {
            char[] chars = HttpUtility.HtmlEncode(text).ToCharArray();
            // Starts with 10% spare capacity, for example 110 for a 100-character text.
            // StringBuilder grows further on its own when more references are added.
            var result = new StringBuilder(text.Length + (int)(text.Length * 0.1));
            foreach (var c in chars)
            {
                int value = Convert.ToInt32(c);
                if (value > 127)
                    result.AppendFormat("&#{0};", value);
                else if (value == 32)
                    result.Append("%20");
                else
                    result.Append(c);
            }
            return result.ToString();
        }
        /// <summary>
        /// Progress for a book download. For example, 512 of 2048 bytes gives 25.0, shown as 25 and
        /// "25%".
        /// </summary>
        void DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            double receive = e.BytesReceived;
            double total = e.TotalBytesToReceive;
            double percentage = receive / total * 100;
            // Floor followed by a round trip through text gives an int, so 37.9 becomes "37" and
            // then 37.
            int convertedPercentage = int.Parse(Math.Floor(percentage).ToString());
            ProgressValue = convertedPercentage;
            strProgressValue = convertedPercentage + "%";
        }
        /// <summary>
        /// Same arithmetic as DownloadProgressChanged, attached to the catalogue request in
        /// LoadBooksListFromServer.
        /// </summary>
        void webclient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            double receive = e.BytesReceived;
            double total = e.TotalBytesToReceive;
            double percentage = receive / total * 100;
            int convertedPercentage = int.Parse(Math.Floor(percentage).ToString());
            ProgressValue = convertedPercentage;
            strProgressValue = convertedPercentage + "%";
        }
        /// <summary>
        /// Copies a packaged resource at the relative path file into the store under that same
        /// path. Nothing happens if the file is already present.
        /// </summary>
        public static void CopyContentToIsolatedStorage(string file)
        {
            //obtain the virtual store for the application
            IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication();

            //if we don't have the file then create it
            if (!iso.FileExists(file))
            {
                // For "Books/a.epub" this gives "Books", which is created first because CreateFile
                // needs the directory to exist.
                string directoryName = Path.GetDirectoryName(file);

                //since we have to create a new store, first check if we need directories
                if (!iso.DirectoryExists(directoryName))
                {
                    iso.CreateDirectory(directoryName);
                }

                //open a stream to the resource
                using (Stream input = Application.GetResourceStream(new Uri(file, UriKind.Relative)).Stream)
                {
                    //copy the file
                    using (IsolatedStorageFileStream output = iso.CreateFile(file))
                    {
                        int readCount = 0;
                        byte[] buffer = new byte[4096];

                        // Copies in 4096-byte chunks. The last Read returns 0, writes nothing and
                        // ends the loop.
                        do
                        {
                            readCount = input.Read(buffer, 0, buffer.Length);
                            output.Write(buffer, 0, readCount);
                        } while (readCount > 0);
                    }
                }
            }
        }
        void webclient_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            // The link saved by DownloadBook. It is removed right away, so a later download starts
            // with a fresh key.
            string param = IsolatedStorageSettings.ApplicationSettings["FileName"].ToString();
            IsolatedStorageSettings.ApplicationSettings.Remove("FileName");
            string fileName;
            #region for Pdf file
            // The extension after the last '.' is compared case-sensitively. "x.pdf" takes this
            // branch, while "x.PDF" goes to the EPUB branch.
            if (param.Substring(param.LastIndexOf('.') + 1) == "pdf")
            {
                // A PDF is stored at the root of the store under its bare file name. Any earlier
                // copy is deleted first so the new download replaces it; on a failed request, as
                // for an EPUB, nothing is written and the old copy stays.
                param = param.Substring(param.LastIndexOf('/') + 1);
                fileName = param;
                if (e.Error != null)
                {
                    MessageBox.Show("Cannot download book '" + param + "'. Please try it later.");
                    IsNotDownloading = true;
                    IsDownloading = false;
                    return;
                }
                using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    try
                    {
                        if (isf.FileExists(fileName))
                            isf.DeleteFile(fileName);

                        try
                        {
                            IsNotDownloading = false;
                            IsDownloading = true;
                            ProgressValue = 0;
                            strProgressValue = string.Empty;

                            double totalBytes = 0;
                            double receive = 0;

                            using (IsolatedStorageFileStream fileStream = new IsolatedStorageFileStream(fileName, FileMode.Create, isf))
                            using (BinaryWriter writer = new BinaryWriter(fileStream))
                            {
                                Stream str = e.Result;
                                // The loop below reads until the count of copied bytes reaches
                                // this length.
                                long totalBytesToReceive = str.Length;
                                totalBytes = totalBytesToReceive;
                                byte[] buffer = new byte[1024];
                                int byteCount = 0;
                                using (BinaryReader reader = new BinaryReader(e.Result))
                                {
                                    while (byteCount < totalBytesToReceive)
                                    {
                                        // Read may return fewer than 1024 bytes. For a 2500-byte
                                        // file the chunks are 1024, 1024 and 452, and progress
                                        // goes 40, 81, 100.
                                        int bytesRead = reader.Read(buffer, 0, buffer.Length);
                                        byteCount += bytesRead;
                                        writer.Write(buffer, 0, bytesRead);

                                        // byteCount is an int, but dividing by the double
                                        // totalBytes makes this a floating-point division, so the
                                        // result isn't truncated to 0 mid-download.
                                        receive = byteCount / totalBytes * 100;
                                        int convertedReceive = int.Parse(Math.Floor(receive).ToString());
                                        ProgressValue = convertedReceive;
                                        strProgressValue = convertedReceive + "%";
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                    finally
                    { }
                }
                // Reset after the copy, whether it succeeded or not, so the view leaves the
                // downloading state.
                IsNotDownloading = true;
                IsDownloading = false;
                ProgressValue = 0;
                // The last entry is dropped before LoadbooksData replaces BooksItems and BookList
                // with a fresh read of Ebooks.xml.
                if (BooksItems.Count > 0)
                    BooksItems.Remove(BooksItems[BooksItems.Count - 1]);
                LoadbooksData();
                NotifyPropertyChanged("BooksItems");
                NotifyPropertyChanged("There");
                BooksViewModel bvm = new BooksViewModel();
            }
            #endregion
            #region for epub file
            else
            {
                // For a link ending "/war.epub", param becomes "war.epub", the folder becomes
                // EPubFolder + "/war", and the file is saved as EPubFolder + "/war/war.epub".
                // DeleteBook, HasInToc and HasInBook derive this same path.
                param = param.Substring(param.LastIndexOf('/')+1);
                string folderName = App.EPubFolder + @"/" + param.Substring(0, param.LastIndexOf("."));
                fileName = folderName + @"/" + param;
                // On a failed request nothing is written and any earlier copy stays in place.
                if (e.Error != null)
                {
                    MessageBox.Show("Cannot download book '" + param + "'. Please try it later.");
                    IsNotDownloading = true;
                    IsDownloading = false;
                }
                else
                {
                    using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        // The per-book folder must exist before the file stream is created inside
                        // it.
                        if (!isf.DirectoryExists(folderName))
                            isf.CreateDirectory(folderName);

                        if (isf.FileExists(fileName))
                            isf.DeleteFile(fileName);
                        try
                        {
                            IsNotDownloading = false;
                            IsDownloading = true;
                            ProgressValue = 0;
                            strProgressValue = string.Empty;

                            double totalBytes = 0;
                            double receive = 0;

                            using (IsolatedStorageFileStream fileStream = new IsolatedStorageFileStream(fileName, FileMode.Create, isf))
                            using (BinaryWriter writer = new BinaryWriter(fileStream))
                            {
                                Stream str = e.Result;
                                long totalBytesToReceive = str.Length;
                                totalBytes = totalBytesToReceive;
                                byte[] buffer = new byte[1024];
                                int byteCount = 0;
                                using (BinaryReader reader = new BinaryReader(e.Result))
                                {

                                    while (byteCount < totalBytesToReceive)
                                    {
                                        int bytesRead = reader.Read(buffer, 0, buffer.Length);
                                        byteCount += bytesRead;
                                        writer.Write(buffer, 0, bytesRead);

                                        receive = byteCount / totalBytes * 100;
                                        int convertedReceive = int.Parse(Math.Floor(receive).ToString());
                                        ProgressValue = convertedReceive;
                                        strProgressValue = convertedReceive + "%";
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Cannot download book '" + param + "'. Please try it later.");
                            IsNotDownloading = true;
                            IsDownloading = false;
                            if (BooksItems.Count > 0)
                                BooksItems.Remove(BooksItems[BooksItems.Count - 1]);
                            LoadbooksData();
                            NotifyPropertyChanged("BooksItems");
                            return;
                        }


                        // Old copies are deleted before the new ones are extracted.
                        string cover_filename = folderName + @"/cover.png";
                        if (isf.FileExists(cover_filename))
                            isf.DeleteFile(cover_filename);

                        string toc_filename = folderName + @"/toc.txt";
                        if (isf.FileExists(toc_filename))
                            isf.DeleteFile(toc_filename);

                        // Both side files are opened with FileMode.Create, so cover.png and
                        // toc.txt exist afterwards even when the EPUB yields no cover or contents;
                        // in that case they are left empty.
                        using (IsolatedStorageFileStream stream = isf.OpenFile(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                        using (IsolatedStorageFileStream coverStream = new IsolatedStorageFileStream(cover_filename, System.IO.FileMode.Create, System.IO.FileAccess.Write, isf))
                        using (IsolatedStorageFileStream tocStream = new IsolatedStorageFileStream(toc_filename, System.IO.FileMode.Create, System.IO.FileAccess.Write, isf))
                        {
                            using (Epub reader = new Epub(stream))
                            {
                                // cover.png receives the base64 text of the image exactly as
                                // StreamWriter writes it, not decoded image bytes.
                                if (!String.IsNullOrEmpty(reader.CoverImageBase64))
                                {
                                    using (StreamWriter sw = new StreamWriter(coverStream))
                                    {
                                        sw.Write(reader.CoverImageBase64);
                                        sw.Close();
                                        sw.Dispose();
                                    }
                                }
                                // Saved as plain text to toc.txt, which HasInToc searches without
                                // opening the EPUB.
                                string tocText = reader.GetTableOfContentAsPlaintext();
                                if (!String.IsNullOrEmpty(tocText))
                                {
                                    using (StreamWriter sw = new StreamWriter(tocStream))
                                    {
                                        sw.Write(tocText);
                                        sw.Close();
                                        sw.Dispose();
                                    }
                                }
                            }
                            coverStream.Close();
                            coverStream.Dispose();
                            stream.Close();
                            stream.Dispose();
                        }
                    }

                    // Reached only after a successful copy and extraction; the catalogue is then
                    // reloaded as in the PDF branch.
                    IsNotDownloading = true;
                    IsDownloading = false;
                    ProgressValue = 0;
                    if (BooksItems.Count > 0)
                        BooksItems.Remove(BooksItems[BooksItems.Count - 1]);
                    LoadbooksData();
                    NotifyPropertyChanged("BooksItems");
                    NotifyPropertyChanged("There");
                    BooksViewModel bvm = new BooksViewModel();
                }
            }
            #endregion
        }
        /// <summary>
        /// Every book's link is stored under "PDFFileName", whatever its type. The case-sensitive
        /// extension test then picks between the PDF and EPUB paths.
        /// </summary>
        private void ViewBook(object param)
        {
            IsolatedStorageSettings.ApplicationSettings["PDFFileName"] = param;
            if (param.ToString().Substring(param.ToString().LastIndexOf('.') + 1) == "pdf")
            {
                // On Mac OS X a MyHyperLink is built from the HTML-encoded link. On any other
                // platform the PDF viewer page is opened, with this page recorded as the one to
                // return to.
                if (PlatformID.MacOSX == System.Environment.OSVersion.Platform)
                {
                    MyHyperLink hyperLink = new MyHyperLink(HtmlEncode(param.ToString()));
                }
                else
                {
                    App.PreviousPage = "/Views/Books.xaml";
                    App.Navigate("/Views/PDFViewer.xaml");
                }
            }
            else
            {            
                string fileName = param.ToString();
                // No +1 here, so the leading slash is kept. A link ending "/war.epub" is stored
                // under "fileName" as "/war.epub".
                fileName = fileName.Substring(fileName.LastIndexOf('/'));
                userSettings["fileName"] = fileName;
                // The current search text is stored alongside the file name before the reader page
                // is opened.
                userSettings["BookSearchedText"] = SearchedText;
                App.PreviousPage = "/Views/Books.xaml";
                App.Navigate("/Views/ReadEBook.xaml");
            }            
        }
        private void DeleteBook(object param)
        {
            if (MessageBox.Show("Do you want to remove the file?", "Alert", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                // The per-book folder under EPubFolder is removed, and a PDF stored at the store
                // root. A name with no '.' makes Substring(0, -1) throw.
                string fileName = param.ToString().Substring(param.ToString().LastIndexOf('/') + 1);
                // For "war.epub" the folder is EPubFolder + "/war". A bare "war.epub" at the store
                // root is also removed, which is where a PDF is kept.
                string FolderName = App.EPubFolder + @"/" + fileName.Substring(0, fileName.LastIndexOf("."));
                using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (isf.FileExists(fileName))
                        isf.DeleteFile(fileName);
                    if (isf.DirectoryExists(FolderName))
                    {
                        // GetFileNames returns names only, so each one is prefixed with the
                        // folder. The files are deleted first because DeleteDirectory needs an
                        // empty folder; only files are removed, not subfolders.
                        string[] fileNames = isf.GetFileNames(FolderName + @"/*");
                        foreach (string name in fileNames)
                        {
                            if (isf.FileExists(FolderName + @"/" + name))
                                isf.DeleteFile(FolderName + @"/" + name);
                        }
                        isf.DeleteDirectory(FolderName);
                    }
                }
                // LoadbooksData reloads with the current SearchedText, so the deleted book stays
                // listed if the catalogue still holds it.
                NotifyPropertyChanged("BooksItems");
                LoadbooksData();
                NotifyPropertyChanged("There");
                NotifyPropertyChanged("BookList");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private string _searchedText;
        /// <summary>
        /// Bound search box text. A null, empty, or "Search ebooks" value means no filter. HasInToc
        /// and HasInBook call ToLower on it and are only reached when it is non-empty.
        /// </summary>
        public string SearchedText
        {
            get
            {
                return _searchedText;
            }
            set
            {
                _searchedText = value;
                NotifyPropertyChanged("SearchedText");
            }
        }
        /// <summary>
        /// Returns true when the EPUB's extracted toc.txt contains SearchedText, ignoring case. For
        /// example, "inchon" matches "Inchon Landing". A PDF, or a book with no toc.txt, gives
        /// false.
        /// </summary>
        private bool HasInToc(string fileName, IsolatedStorageFile store)
        {
            bool has = false;
            if (fileName.Substring(fileName.LastIndexOf('.') + 1) == "pdf")
            {
            }
            else
            {
                fileName = fileName.Substring(fileName.LastIndexOf('/') + 1);
                string FolderName = App.EPubFolder + @"/" + fileName.Substring(0, fileName.LastIndexOf("."));
                string filename = FolderName + @"/toc.txt";
                if (store.FileExists(filename))
                {
                    using (IsolatedStorageFileStream fileStream = store.OpenFile(filename, FileMode.Open))
                    using (StreamReader reader = new StreamReader(fileStream))
                    {
                        string toc = reader.ReadToEnd();
                        if (toc.ToLower().Contains(SearchedText.ToLower()))
                            has = true;
                    }
                }
            }
            return has;
        }
        /// <summary>
        /// Opens the stored EPUB and runs Epub.Search with SearchedText. Returns true only when a
        /// non-null list with at least one hit comes back. Any exception is shown with the file
        /// name and turns into false, so one unreadable book doesn't stop the filter loop.
        /// </summary>
        private bool HasInBook(string fileName, IsolatedStorageFile store)
        {
            bool has = false;
            try
            {

                if (fileName.Substring(fileName.LastIndexOf('.') + 1) == "pdf")
                {
                }
                else
                {
                    fileName = fileName.Substring(fileName.LastIndexOf('/') + 1);
                    string FolderName = App.EPubFolder + @"/" + fileName.Substring(0, fileName.LastIndexOf("."));
                    // Same path as in webclient_OpenReadCompleted, e.g. EPubFolder +
                    // "/war/war.epub"; a book that was never downloaded gives false.
                    string filename = FolderName + @"/" + fileName;
                    if (store.FileExists(filename))
                    {
                        using (IsolatedStorageFileStream fileStream = store.OpenFile(filename, FileMode.Open))
                        using (StreamReader reader = new StreamReader(fileStream))
                        using (Epub epubReader = new Epub(fileStream))
                        {
                            List<SearchContent> content = epubReader.Search(SearchedText);

                            if (content != null)
                            {
                                if (content.Count > 0)
                                {
                                    has = true;
                                }
                            }
                            epubReader.Dispose();
                        }
                    }
                }
                return has;
            }
            catch (IsolatedStorageException e)
            {
                MessageBox.Show(fileName + "----" + e.ToString());
                has = false;
                return false;
            }
            catch (Exception e)
            {
                MessageBox.Show(fileName + "----" + e.ToString());
                has = false;
                return false;
            }
        }
        /// <summary>
        /// Entry point for reloading. Any exception from reading or parsing the catalogue, such as
        /// a missing element or a bad number, is shown as a message instead of propagating.
        /// </summary>
        public void LoadbooksData()
        {
            try
            {
                LoadBooksFromIsolatedStorage();
                BookList = new PagedCollectionView(BooksItems);
                NotifyPropertyChanged("BookList");                
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// Reads Ebooks.xml, applies the search filter, and replaces BooksItems and BookList. If
        /// the file is absent, it starts a server request and returns without changing the list.
        /// </summary>
        private void LoadBooksFromIsolatedStorage()
        {
            IsDownloading = true;
            ProgressValue = 0;
            string path = App.EPubFolder + @"/Ebooks.xml";
            using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (isf.FileExists(path))
                {
                    using (IsolatedStorageFileStream fileStream = isf.OpenFile(path, FileMode.Open))
                    using (StreamReader reader = new StreamReader(fileStream))
                    {
                        using (XmlReader xmlReader = XmlReader.Create(fileStream))
                        {
                            XDocument document = XDocument.Load(xmlReader);
                            List<EBook> lstEBooks = new List<EBook>();
                            // Each Ebook element must have every child listed here. A missing one
                            // throws NullReferenceException, and a non-numeric ID makes
                            // Int32.Parse throw; LoadbooksData catches both. The result is sorted
                            // by Name.
                            List<EBook> lstBook = (from epubBooks in document.Element("Ebooks").Elements("Ebook")
                                                   select new EBook
                                                   {
                                                       ServerBookID = Int32.Parse(epubBooks.Element("ServerBookID").Value),
                                                       CategoryID = Int32.Parse(epubBooks.Element("CategoryID").Value),
                                                       CategoryName = epubBooks.Element("CategoryName").Value,
                                                       AuthorID=Int32.Parse(epubBooks.Element("AuthorID").Value),
                                                       AuthorName = epubBooks.Element("AuthorName").Value,
                                                       Name = epubBooks.Element("Name").Value,
                                                       Path = epubBooks.Element("Path").Value,
                                                       Publisher = epubBooks.Element("Publisher").Value,
                                                       PublishDate = DateTime.Parse(epubBooks.Element("PublishDate").Value),
                                                       BookVersion = epubBooks.Element("BookVersion").Value
                                                   }).ToList().OrderBy(x => x.Name).ToList();

                            #region for search Book List data
                            // The checks run cheapest first: the name, then toc.txt, then a full
                            // search of the book. Because they are else-if branches, each book is
                            // added at most once.
                            if (!String.IsNullOrEmpty(SearchedText))
                            {
                                if (!(SearchedText.Equals("Search ebooks")))
                                {
                                    foreach (EBook ebook in lstBook)
                                    {
                                        if (ebook.Name.ToLower().Contains(SearchedText.ToLower()))
                                        {
                                            lstEBooks.Add(ebook);
                                        }
                                        else if (ebook.Path.Substring(ebook.Path.LastIndexOf('.') + 1) == "epub" && HasInToc(ebook.Path, isf))
                                        {
                                            lstEBooks.Add(ebook);
                                        }
                                        else if (ebook.Path.Substring(ebook.Path.LastIndexOf('.') + 1) == "epub" && HasInBook(ebook.Path, isf))
                                        {
                                            lstEBooks.Add(ebook);
                                        }
                                    }
                                }
                                else
                                {
                                    lstEBooks = lstBook;
                                }
                            }
                            else
                            {
                                lstEBooks = lstBook;
                            }
                            #endregion

                            // The old list is emptied and then replaced with a copy of the
                            // filtered results, so BookList is rebuilt over the new list.
                            BooksItems.Clear();
                            List<EBook> pageResults = new List<EBook>();
                            foreach (EBook ebook in lstEBooks)
                            {
                                pageResults.Add(ebook);
                            }
                            BooksItems = pageResults;
                            BookList = new PagedCollectionView(BooksItems);

                            xmlReader.Close(); xmlReader.Dispose();
                        }
                        reader.DiscardBufferedData();
                        reader.Close();reader.Dispose(); fileStream.Close(); fileStream.Dispose();
                        IsDownloading = false;
                        ProgressValue = 0;
                    }
                    isf.Dispose();

                    // Shown only when a non-blank search leaves no books; clearSearch and an
                    // unfiltered load never show it.
                    if (BookList.Count == 0 && SearchedText != null && SearchedText.Trim() != string.Empty)
                    {                    
                        MessageBox.Show("No results found!");
                    }
                }
                else
                {
                    // No catalogue is stored yet, so the list is fetched. The reload happens in
                    // webclient_DownloadStringCompleted, which calls back into this method once
                    // Ebooks.xml is written.
                    LoadBooksListFromServer();
                }
            }
        }
        /// <summary>
        /// Requests the catalogue as JSON. With a GridPageSize of 20 the URL ends "/GetEBook/0/20".
        /// The parameter is ignored, so the Sync command and direct calls behave the same.
        /// </summary>
        private void LoadBooksListFromServer(object param = null)
        {
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                string serviceUrl = App.ServicePath + @"/GetEBook/0/" + App.GridPageSize;
                WebClient webclient = new WebClient();
                IsDownloading = true;
                ProgressValue = 0;
                webclient.DownloadStringAsync(new Uri(serviceUrl));
                webclient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(webclient_DownloadProgressChanged);
                webclient.DownloadStringCompleted += new DownloadStringCompletedEventHandler(webclient_DownloadStringCompleted);
            }
            else
            {
                IsDownloading = false;
                ProgressValue = 0;

                MessageBox.Show("Your Network is down. Please Turn on the Network and press Sync button to load data from server.", "Error", MessageBoxButton.OK);
                return;
            }
        }
        /// <summary>
        /// Turns the service reply into Ebooks.xml and reloads. On a request error, the flags are
        /// reset and nothing in storage changes.
        /// </summary>
        void webclient_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            string booksJson = string.Empty;
            if (e.Error != null)
            {
                IsDownloading = false;
                ProgressValue = 0;
                MessageBox.Show("There is an error occured. Please try again.");
                return;
            }
            else
            {
                try
                {
                    booksJson = e.Result;
                    // The raw JSON is also cached under the "BooksItems" setting.
                    userSettings["BooksItems"] = booksJson;
                }
                catch (Exception er)
                {
                }
                ReturnBase model = null;
                try
                {

                    JsonSerializerSettings jsonSettings = new JsonSerializerSettings();
                    jsonSettings.Culture = new System.Globalization.CultureInfo(App.CultureString);
                    // Numbers and dates are parsed with the culture named by App.CultureString. An
                    // empty reply gives an empty ReturnBase instead of calling the parser.
                    model = !string.IsNullOrEmpty(booksJson) ? JsonConvert.DeserializeObject<ReturnBase>(booksJson, jsonSettings) : new ReturnBase();
                    // The element names match those LoadBooksFromIsolatedStorage reads back.
                    // PublishDate is written through XElement's DateTime formatting, which
                    // DateTime.Parse reads again on load.
                    XDocument dataDocument = new XDocument(
                    new XDeclaration("1.0", "UTF-8", "yes"),
                    new XElement("Ebooks",
                    from ebooks in model.lstEBook
                    select new XElement("Ebook",
                    new XElement("ServerBookID", ebooks.ServerBookID),
                    new XElement("CategoryID", ebooks.CategoryID),
                    new XElement("CategoryName", ebooks.CategoryName),
                    new XElement("AuthorID",ebooks.AuthorID),
                    new XElement("AuthorName", ebooks.AuthorName),
                    new XElement("Name", ebooks.Name),
                    new XElement("Path", ebooks.Path),
                    new XElement("Publisher", ebooks.Publisher),
                    new XElement("PublishDate", ebooks.PublishDate),
                    new XElement("BookVersion", ebooks.BookVersion)
                                )));



                    string path = App.EPubFolder + @"/Ebooks.xml";
                    using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        // EPubFolder is created here on first sync, because the catalogue and
                        // every EPUB folder live under it.
                        if (!isf.DirectoryExists(App.EPubFolder))
                            isf.CreateDirectory(App.EPubFolder);

                        if (isf.FileExists(path))
                            isf.DeleteFile(path);
                        using (IsolatedStorageFileStream fileStream = new IsolatedStorageFileStream(path, FileMode.Create, isf))
                        {
                            dataDocument.Save(fileStream);
                            fileStream.Close();
                            fileStream.Dispose();
                        }
                        isf.Dispose();
                    }
                    IsDownloading = false;
                    ProgressValue = 0;
                    // Calls the loader directly, and since Ebooks.xml now exists it takes the file
                    // branch rather than requesting the server again.
                    LoadBooksFromIsolatedStorage();
                }
                catch (JsonReaderException)
                {
                    MessageBox.Show("Cannot display list of books. Please try it later.");
                    IsDownloading = false;
                    ProgressValue = 0;
                    return;
                }
                catch (JsonException)
                {
                    MessageBox.Show("Cannot display list of books. Please try it later.");
                    IsDownloading = false;
                    ProgressValue = 0;
                    return;
                }
                catch (Exception)
                {
                    MessageBox.Show("Cannot display list of books. Please try it later.");
                    IsDownloading = false;
                    ProgressValue = 0;
                    return;
                }
            }

        }
        /// <summary>
        /// The handler is copied to a local first, so a subscriber removed between the null check
        /// and the call can't leave a null delegate to invoke.
        /// </summary>
        private void NotifyPropertyChanged(String PropertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(PropertyName));
            }
        }

        #endregion
    }
}
