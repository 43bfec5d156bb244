/*
 * Shows a fixed wiki address in an embedded web browser and offers buttons that move to other
 * views through App.Navigate. When the page loads out of browser, it retitles the main window and
 * clears the shared encyclopedia search text. Script notifications from the hosted page appear as
 * message boxes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace KoreanWar.PC.Views
{
    public partial class Wiki : Page
    {

        public Wiki()
        {
            InitializeComponent();

            // Navigation starts in the constructor, before Loaded fires, so the wiki loads whether
            // or not the out-of-browser branch below runs.
            browseWiki.Navigate(new Uri("http://wiki.history-collection.example/", UriKind.Absolute));
            
            Loaded += this.Wiki_Loaded;
        }

        private void Wiki_Loaded(object sender, RoutedEventArgs e)
        {
          
            // Only out of browser is there a main window to retitle, so inside a browser this
            // handler changes nothing.
            if (Application.Current.IsRunningOutOfBrowser)
            {
                Application.Current.MainWindow.Title = "Korean War Collection - Wiki";
                if (App.EncyclopediaSearchTextValue != String.Empty)
                    App.EncyclopediaSearchTextValue = String.Empty; // Clear out the encyclopedia search text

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
            // Reloads the same start address as the constructor, taking the browser back to the
            // wiki's first page after following links.
            browseWiki.Navigate(new Uri("http://wiki.history-collection.example/", UriKind.Absolute));
        }

        #region Wiki Browser Script Events Add

        private void browseWiki_ScriptNotify(object sender, NotifyEventArgs e)
        {
            // Null or empty notifications are ignored, so no blank message box appears.
            if (!string.IsNullOrEmpty(e.Value))
            {
                MessageBox.Show(e.Value);
            }
        }

        #endregion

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
