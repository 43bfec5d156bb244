using System;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using KoreanWar.PC.ViewModels;
using KoreanWar.PC.Controls;

namespace KoreanWar.PC.Views
{
    public partial class Website : Page
    {
        public Website()
        {
            InitializeComponent();
            WebsiteBrowser.Loaded += new RoutedEventHandler(WebsiteBrowser_Loaded);
        }

        void WebsiteBrowser_Loaded(object sender, RoutedEventArgs e)
        {
            // The WebBrowser control only renders when running out of browser, so the title and
            // page load are skipped in the browser.
            if (Application.Current.IsRunningOutOfBrowser)
            {
                Application.Current.MainWindow.Title = "Korean War Collection - Website";

                // Loads the site each time the control raises Loaded, not once per page instance.
                WebsiteBrowser.Navigate(new Uri("http://www.commemoration.example/", UriKind.Absolute));

                // Clears the shared encyclopedia search text on arriving here, so a later visit to
                // the Encyclopedia page does not start from an old search.
                if (App.EncyclopediaSearchTextValue != string.Empty)
                    App.EncyclopediaSearchTextValue = string.Empty;
            }

        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        /// <summary>
        /// Receives script notifications from hosted page content; non-empty values are filtered
        /// here but not yet acted on.
        /// </summary>
        private void WebsiteBrowser_ScriptNotify(object sender, System.Windows.Controls.NotifyEventArgs e)
        {
            if (!String.IsNullOrEmpty(e.Value))
            {
            }
        }
        #region Navigation Buttons

        /// <summary>
        /// Books Click Button
        /// Will redirect user to Books Page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Books_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Each navigation button goes through App.Navigate with a page path relative to the
            // application root.
            App.Navigate("/Views/Books.xaml");
        }

        /// <summary>
        /// Encyclopedia Button Click
        /// Will redirect user to Encyclopedia Page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Encyclopedia_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            App.Navigate("/Views/Encyclopedia.xaml");
        }

        /// <summary>
        /// Wiki Button Click
        /// Will redirect user to wiki page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Wiki_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            App.Navigate("/Views/Wiki.xaml");
        }

        /// <summary>
        /// Website Button Click
        /// Will redirect user to website page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnVistWebsite_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Navigates to this same page, which builds a new instance and loads the site again.
            App.Navigate("/Views/Website.xaml");
        }

        /// <summary>
        /// About Us Button Click
        /// Will redirect user to About unpage.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAboutUs_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            App.Navigate("/Views/AboutUs.xaml");
        }

        /// <summary>
        /// Home button Click
        /// Will redirect to home screen.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnViewHome_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            App.Navigate("/Views/home.xaml");
        }
        #endregion

        /// <summary>
        /// Handler wired from the page markup; it has no behaviour yet.
        /// </summary>
        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
        }

    }
}
