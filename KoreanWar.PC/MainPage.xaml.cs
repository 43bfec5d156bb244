/*
 * Hosts the application shell: menu handlers swap pages inside ContentFrame using fixed view URIs,
 * and a failed navigation sends the frame back to the Books view. When the app runs out of the
 * browser, the constructor maximizes the main window and the Exit handler closes it; inside the
 * browser Exit does nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using System.Windows.Navigation;

namespace KoreanWar.PC
{
    public partial class MainPage : UserControl
    {
        public MainPage()
        {
            if (Application.Current.IsRunningOutOfBrowser)
            {
                if (Application.Current.MainWindow.WindowState != System.Windows.WindowState.Maximized)
                    Application.Current.MainWindow.WindowState = System.Windows.WindowState.Maximized;   
            }
            InitializeComponent();
        }

        private void Books_Click(object sender, RoutedEventArgs e)
        {
            ContentFrame.Navigate(new Uri("/Views/Books.xaml", UriKind.Relative));
        }

        private void Encyclopedia_Click(object sender, RoutedEventArgs e)
        {
            ContentFrame.Navigate(new Uri("/Views/Encyclopedia.xaml", UriKind.Relative));
        }

        private void Wiki_Click(object sender, RoutedEventArgs e)
        {
            ContentFrame.Navigate(new Uri("/Views/Wiki.xaml", UriKind.Relative));
        }

        private void frameContainer_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            // Marking the failure handled keeps it from surfacing as an unhandled error, and the
            // user lands on Books instead.
            e.Handled = true;
            ContentFrame.Navigate(new Uri("/Views/Books.xaml", UriKind.Relative));
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The window is closed only out of browser. Any exception from Close is ignored,
                // so the app stays open.
                if (Application.Current.IsRunningOutOfBrowser)
                {
                    Application.Current.MainWindow.Close();
                }
            }
            catch (Exception)
            {
                
            }
        }
    }
}
