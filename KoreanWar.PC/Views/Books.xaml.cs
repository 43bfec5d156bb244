using System.Windows;
using System.Windows.Controls;

namespace KoreanWar.PC.Views
{
    public partial class Books : Page
    {
        public Books()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(Books_Loaded);
        }

        void Books_Loaded(object sender, RoutedEventArgs e)
        {
            if (Application.Current.IsRunningOutOfBrowser)
            {
                Application.Current.MainWindow.Title = "Korean War Collection - Books";
                if (App.EncyclopediaSearchTextValue != string.Empty)
                    App.EncyclopediaSearchTextValue = string.Empty; // Clear out the encyclopedia search text
            }
        }

        #region Navigation Buttons

        /// <summary>
        /// Encyclopedia Button Click
        /// Will redirect user to Encyclopedia Page
        /// </summary>
        private void Encyclopedia_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            App.Navigate("/Views/Encyclopedia.xaml");
        }

        /// <summary>
        /// Wiki Button Click
        /// Will redirect user to wiki page
        /// </summary>
        private void Wiki_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            App.Navigate("/Views/Wiki.xaml");
        }

        /// <summary>
        /// Website Button Click
        /// Will redirect user to website page
        /// </summary>
        private void btnVistWebsite_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            App.Navigate("/Views/Website.xaml");
        }

        /// <summary>
        /// About Us Button Click
        /// Will redirect user to About us page.
        /// </summary>
        private void btnAboutUs_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            App.Navigate("/Views/AboutUs.xaml");
        }

        /// <summary>
        /// Home button Click
        /// Will redirect to home screen.
        /// </summary>
        private void btnViewHome_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            App.Navigate("/Views/Home.xaml");
        }
        #endregion
    }
}
