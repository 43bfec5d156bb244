/*
 * Hosts a search page whose search is carried out by a SearchViewModel taken from the layout
 * root's DataContext. When the page loads out of browser, it sets the window title and refills the
 * search box from the isolated-storage setting "SearchText". Pressing Enter anywhere under the
 * layout root passes the box text to the view model's SearchCommand. The button handlers switch
 * pages through App.Navigate.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.IO.IsolatedStorage;
using KoreanWar.PC.ViewModels;
using System.Net.NetworkInformation;
using System.Windows.Input;
using EpubReader;
using System.Windows.Threading;
using System.Windows.Resources;
using KoreanWar.PC.Converters;
using System.Windows.Browser;
namespace KoreanWar.PC.Views
{
    public partial class SearchContent : Page
    {
        public SearchContent()
        {
            InitializeComponent();
            // The Loaded handler is registered here, so the title and the restored text are
            // applied each time the page is loaded.
            Loaded += new RoutedEventHandler(SearchContent_Loaded);
           
        }
        private void SearchContent_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
           
            // Inside a browser, neither the title nor the saved search text is applied.
            if (Application.Current.IsRunningOutOfBrowser)
            {
                Application.Current.MainWindow.Title = "Korean War Collection - Search Content";
                
                // "SearchText" exists once a search has run. Restoring the text only fills the
                // box; no search runs until Enter is pressed.
                if (IsolatedStorageSettings.ApplicationSettings.Contains("SearchText"))
                    Search.Text = IsolatedStorageSettings.ApplicationSettings["SearchText"].ToString();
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

        private void btnAboutUs_Click(object sender, RoutedEventArgs e)
        {
            App.Navigate("/Views/AboutUs.xaml");
        }
        private void btnViewHome_Click(object sender, RoutedEventArgs e)
        {
            App.Navigate("/Views/Home.xaml");
        }

        private void btnVistWebsite_Click(object sender, RoutedEventArgs e)
        {
            App.Navigate("/Views/Website.xaml");
        }

        /// <summary>
        /// Event added for search key enter
        /// </summary>
        private void LayoutRoot_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // The handler sits on LayoutRoot and key-up events bubble, so Enter pressed in the
            // search box or any other focused child reaches it.
            if (e.Key == Key.Enter)
            {
                // If the DataContext is not a SearchViewModel, the cast gives null and Enter does
                // nothing.
                SearchViewModel searchModel = LayoutRoot.DataContext as SearchViewModel;
                if (searchModel != null)
                    searchModel.SearchCommand.Execute(this.Search.Text);
            }
        }
    }
}
