using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;

namespace KoreanWar.PC.Views
{
    public partial class AboutUs : Page
    {
        public AboutUs()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(AboutUs_Loaded);
            
        }



        /// <summary>
        /// Unlike the Website and Encyclopedia pages, this sets the title without checking for
        /// out-of-browser mode.
        /// </summary>
        void AboutUs_Loaded(object sender, RoutedEventArgs e)
        {
            Application.Current.MainWindow.Title = "Korean War Collection - About Us";

            // Clears the shared encyclopedia search text, as the Website page does on load.
            if (App.EncyclopediaSearchTextValue != string.Empty)
                App.EncyclopediaSearchTextValue = string.Empty;
        }


        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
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
            // Navigation buttons mirror the other pages and go through App.Navigate with
            // root-relative paths.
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
            // Navigates to this same page, which creates a new instance and runs AboutUs_Loaded
            // again.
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
            App.Navigate("/Views/Home.xaml");
        }
        #endregion

    }
}
