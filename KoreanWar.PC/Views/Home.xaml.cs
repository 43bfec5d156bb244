/*
 * Code-behind for the home page, which works as a menu. Each time the page loads, and only when
 * running out of browser, it sets the window title and clears the shared encyclopedia search text
 * held on App. Each button handler passes a fixed view path to App.Navigate and does nothing else.
 */
using System.Windows;
using System.Windows.Controls;

namespace KoreanWar.PC.Views
{
    public partial class Home : Page
    {
        public Home()
        {
            InitializeComponent();

            // Loaded can fire each time the page is shown again, so the title and the reset are
            // applied again on every return to Home.
            this.Loaded += new RoutedEventHandler(Home_Loaded);
        }

        void Home_Loaded(object sender, RoutedEventArgs e)
        {
            // MainWindow is only available out of browser.
            if (Application.Current.IsRunningOutOfBrowser)
            {
                Application.Current.MainWindow.Title = "Korean War Collection - Home";
                // A leftover search such as "Inchon" is reset to empty here; a null value also
                // differs from string.Empty, so it too becomes empty.
                if (App.EncyclopediaSearchTextValue != string.Empty)
                    App.EncyclopediaSearchTextValue = string.Empty;
            }
        }

        #region Navigation Buttons

        /// <summary>
        /// Every handler in this region depends on App.Navigate resolving the relative view path; a
        /// path that matches no page fails only when the button is clicked.
        /// </summary>
        private void Books_Click(object sender, RoutedEventArgs e)
        {
            App.Navigate("/Views/Books.xaml");
        }

        private void Encyclopedia_Click(object sender, RoutedEventArgs e)
        {
            App.Navigate("/Views/Encyclopedia.xaml");
        }

        /// <summary>
        /// Searches the text of the downloaded encyclopedia articles.
        /// </summary>
        private void btnSearchContent_Click(object sender, RoutedEventArgs e)
        {
            // Goes to the search page with no query argument; with the search text cleared on
            // load, nothing carries over from an earlier search through that value.
            App.Navigate("/Views/SearchContent.xaml");
        }

        private void Wiki_Click(object sender, RoutedEventArgs e)
        {
            App.Navigate("/Views/Wiki.xaml");
        }

        private void btnVistWebsite_Click(object sender, RoutedEventArgs e)
        {
            App.Navigate("/Views/Website.xaml");
        }

        private void btnAboutUs_Click(object sender, RoutedEventArgs e)
        {
            App.Navigate("/Views/AboutUs.xaml");
        }

        #endregion
    }
}
