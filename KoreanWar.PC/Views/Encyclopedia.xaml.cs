using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using KoreanWar.PC.ViewModels;
using System.Windows.Resources;
using KoreanWar.PC.Controls;

namespace KoreanWar.PC.Views
{
    public partial class Encyclopedia : Page
    {
        public Encyclopedia()
        {
            InitializeComponent();
            
            this.Loaded += new RoutedEventHandler(Encyclopedia_Loaded);
        }



        /// <summary>
        /// Restores the pager when returning from an article opened on this page.
        /// </summary>
        void Encyclopedia_Loaded(object sender, RoutedEventArgs e)
        {
            if (Application.Current.IsRunningOutOfBrowser)
            {
                Application.Current.MainWindow.Title = "Korean War Collection - Encyclopedia";

                // PageSize is set before PageIndex so the restored index counts pages of the
                // current size.
                Pager.PageSize = App.EncyclopediaPageSize;
                // Zero means nothing was saved, so the pager keeps its default first page.
                if (App.EncyclopediaPageIndex != 0)
                {
                    Pager.PageIndex = App.EncyclopediaPageIndex;
                    // The saved index is reset after one use, so later visits start at the first
                    // page.
                    App.EncyclopediaPageIndex = 0;
                }
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        #region Navigation Buttons

        /// <summary>
        /// Books Click
        /// Will redirect user to Books Page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Books_Click(object sender, System.Windows.RoutedEventArgs e)
        {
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
        /// Saves the current page before an article link leaves this page; Encyclopedia_Loaded
        /// reads it back.
        /// </summary>
        private void HyperlinkButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            App.EncyclopediaPageIndex = Pager.PageIndex;
        }

        /// <summary>
        /// Enter in the search box runs the same search as the view model's command.
        /// </summary>
        private void LayoutRoot_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                // The null check covers a DataContext that is missing or of another type, in which
                // case Enter does nothing.
                EncyclopediaViewModel parentViewModel = LayoutRoot.DataContext as EncyclopediaViewModel;
                
                if (parentViewModel != null)
                {
                    // TextToSearch is set before the command runs, and the text is also passed as
                    // the command parameter.
                    parentViewModel.TextToSearch = Search.Text;
                    parentViewModel.SearchCommand.Execute(Search.Text);
                }
            }
        }

    }
}
