using System;
using System.IO.IsolatedStorage;
using System.Windows;
using KoreanWar.PC.Implements;

namespace KoreanWar.PC
{
    public partial class App : Application
    {
        #region Shared values

        public static string EPubFolder = "EPub";
        public static string EncyclopediaFolder = "Encyclopedia";
        public static string EncyclopediaSearchTextValue = string.Empty;
        public static int EncyclopediaPageIndex = 0;
        public static int EncyclopediaPageSize = 20;
        /// <summary>
        /// How many items the Books and Encyclopedia lists ask the service for; they page them locally.
        /// </summary>
        public static int GridPageSize = 1000;
        public static string PreviousPage = string.Empty;
        public static string CultureString = "en-US";
        /// <summary>
        /// A mark of another article ("value#image path"), handed to the ReadArticle page that opens it.
        /// </summary>
        public static string SelectedBookmarkVal = string.Empty;

        /// <summary>
        /// Base address of the content service: setting "ServicePath" when present, else the local server.
        /// </summary>
        public static string ServicePath
        {
            get
            {
                if (IsolatedStorageSettings.ApplicationSettings.Contains("ServicePath"))
                    return IsolatedStorageSettings.ApplicationSettings["ServicePath"].ToString();
                return "http://localhost:5000";
            }
        }

        #endregion

        public App()
        {
            this.Startup += this.Application_Startup;
            InitializeComponent();
        }

        /// <summary>
        /// Navigates the main page's frame to a page path such as "/Views/Books.xaml".
        /// </summary>
        public static void Navigate(string uri)
        {
            ((MainPage)Current.RootVisual).ContentFrame.Navigate(new Uri(uri, UriKind.Relative));
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // The article pages read the rangy scripts from isolated storage.
            using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!isf.DirectoryExists("Scripts"))
                    isf.CreateDirectory("Scripts");
                isf.CopyTextFile("Scripts/rangy-core.js");
                isf.CopyTextFile("Scripts/rangy-serializer.js");
            }
            this.RootVisual = new MainPage();
        }
    }
}
