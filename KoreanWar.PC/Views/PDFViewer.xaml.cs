/*
 * Displays a PDF in an embedded browser control. The constructor reads the isolated-storage
 * setting "PDFFileName", encodes it with HtmlEncode, and navigates the browser control to it as an
 * absolute URI. The Loaded handler is attached only when that setting exists. When running out of
 * browser, that handler sets the window title and clears App.EncyclopediaSearchTextValue. The
 * remaining handlers switch pages through App.Navigate or show script messages.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Media.Animation;
using System.IO.IsolatedStorage;
using KoreanWar.PC.ViewModels;
using System.Net.NetworkInformation;
using System.Text;
using System.Windows.Resources;
using System.Windows.Browser;

namespace KoreanWar.PC.Views
{
    public partial class PDFViewer : Page
    {
        public PDFViewer()
        {
            InitializeComponent();
            if (IsolatedStorageSettings.ApplicationSettings.Contains("PDFFileName"))
            {
                String path = IsolatedStorageSettings.ApplicationSettings["PDFFileName"].ToString();
                // The encoded path must form an absolute URI, or the Uri constructor throws and
                // the page fails to construct.
                browsePDFFile.Navigate(new Uri(HtmlEncode(path), UriKind.Absolute));
                // The handler is attached only inside this branch, so with no stored file name the
                // window title stays unchanged and the shared search text is not cleared.
                Loaded += new RoutedEventHandler(PDFViewer_Loaded);
            }
        }

        /// <summary>
        /// Runs HttpUtility.HtmlEncode first and then walks its output. Any character above 127
        /// becomes a decimal entity and a space becomes %20. For example, "a b" becomes "a%20b" and
        /// "é" becomes "&amp;#233;". A null text throws at text.Length.
        /// </summary>
        public static string HtmlEncode(string text)
        {
            char[] chars = HttpUtility.HtmlEncode(text).ToCharArray();
            // The capacity is only a starting guess of the length plus 10 percent; the builder
            // grows past it when encoding adds more.
            StringBuilder result = new StringBuilder(text.Length + (int)(text.Length * 0.1));
            foreach (char c in chars)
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

        private void PDFViewer_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (Application.Current.IsRunningOutOfBrowser)
            {
                Application.Current.MainWindow.Title = "Korean War Collection - PDF Files";
                // The shared search value is written only when it is not already empty.
                if (App.EncyclopediaSearchTextValue != string.Empty)
                    App.EncyclopediaSearchTextValue = string.Empty;
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
        }
        private void Books_Click(object sender, RoutedEventArgs e)
        {
            App.Navigate("/Views/Books.xaml");
        }
        private void Encyclopedia_Click(object sender, RoutedEventArgs e)
        {

            App.Navigate("/Views/Encyclopedia.xaml");
        }
        private void Wiki_Click(object sender, RoutedEventArgs e)
        {

            App.Navigate("/Views/Wiki.xaml");
        }

        private void browseWiki_ScriptNotify(object sender, NotifyEventArgs e)
        {
            // Null or empty notifications from the page script are ignored; every other value is
            // shown in a message box.
            if (!string.IsNullOrEmpty(e.Value))
            {
                MessageBox.Show(e.Value);
            }
        }

        private void btnVistWebsite_Click(object sender, RoutedEventArgs e)
        {
            App.Navigate("/Views/Website.xaml");
        }

        private void btnAboutUs_Click(object sender, RoutedEventArgs e)
        {
            App.Navigate("/Views/AboutUs.xaml");
        }
        private void btnViewHome_Click(object sender, RoutedEventArgs e)
        {
            App.Navigate("/Views/home.xaml");
        }
    }
}
