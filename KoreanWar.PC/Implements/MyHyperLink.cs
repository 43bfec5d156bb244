using System;
using System.Windows.Controls;

namespace KoreanWar.PC.Implements
{
    /// <summary>
    /// Opens the url in a new browser window as soon as it is constructed.
    /// </summary>
    public class MyHyperLink : HyperlinkButton
    {
        public MyHyperLink(string url)
        {
            this.NavigateUri = new Uri(url, UriKind.Absolute);
            this.TargetName = "_blank";
            this.OnClick();
        }
    }
}
