/*
 * Adds an attached Html property so that a binding can feed an HTML string into a WebBrowser
 * control. Each change of the value runs OnHtmlChanged, which reloads the browser with the new
 * markup. The property has no effect on elements that are not WebBrowser controls.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace KoreanWar.PC.Implements
{
    public static class WebBrowserHelper
    {
        /// <summary>
        /// The change callback fires only when the stored value actually differs, so setting the
        /// same HTML twice does not reload the page.
        /// </summary>
        public static readonly DependencyProperty HtmlProperty =
        DependencyProperty.RegisterAttached("Html", typeof(string), typeof(WebBrowserHelper),
                    new PropertyMetadata(OnHtmlChanged));

        public static string GetHtml(DependencyObject dependencyObject)
        {
            return (string)dependencyObject.GetValue(HtmlProperty);
        }

        public static void SetHtml(DependencyObject dependencyObject, string value)
        {
            dependencyObject.SetValue(HtmlProperty, value);
        }


        private static void OnHtmlChanged(DependencyObject d,
                                 DependencyPropertyChangedEventArgs e)
        {
            WebBrowser webBrowser = d as WebBrowser;
            if (webBrowser == null)
                return;
            // Subscribed once however often the value changes.
            webBrowser.LoadCompleted -= browser_LoadCompleted;
            webBrowser.LoadCompleted += browser_LoadCompleted;

            var html = (e.NewValue ?? string.Empty).ToString();
            // Every new value reloads the whole document from the string; a cleared value shows an
            // empty page.
            webBrowser.NavigateToString(html);
        }

        static void browser_LoadCompleted(object sender, NavigationEventArgs e)
        {
        }
    }
}
