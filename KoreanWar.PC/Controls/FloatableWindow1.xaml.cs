/*
 * Floating window that shows one bitmap in its image element, either left empty or given a picture
 * when it is constructed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace KoreanWar.PC.Controls
{
    public partial class FloatableWindow1 : FloatableWindow
    {
        public FloatableWindow1()
        {
            InitializeComponent();
        }

        #region Constructor
        public FloatableWindow1(BitmapImage imgSrc)
        {
            InitializeComponent();
            // This must come after InitializeComponent, which creates imgArticle.
            imgArticle.Source = imgSrc;

        }
        #endregion
    }
}
