/*
 * Toggle button that carries an image through the ImageSource dependency property, so markup can
 * bind or style the picture shown on the button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace KoreanWar.PC.Controls
{
    public partial class ToggleImageButton : ToggleButton
    {
        #region Process Picture DependencyProperty

        /// <summary>
        /// Registered under the name ImageSource with a null default, so a button shows no image
        /// until one is set.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty =
                            DependencyProperty.Register("ImageSource",
                                        typeof(System.Windows.Media.ImageSource),
                                        typeof(ToggleImageButton),
                                        new PropertyMetadata(null));
        #endregion
        #region Sample

        public ToggleImageButton()
        {
            // Required to initialize variables
            InitializeComponent();
        }

        #region Source

        public System.Windows.Media.ImageSource ImageSource
        {
            get { return (System.Windows.Media.ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        /// <summary>
        /// These static accessors read and write the same ImageSource property on any element
        /// passed in, not only on a ToggleImageButton.
        /// </summary>
        public static System.Windows.Media.ImageSource GetSource(UIElement element)
        {
            return (System.Windows.Media.ImageSource)element.GetValue(ImageSourceProperty);
        }

        public static void SetSource(UIElement element, System.Windows.Media.ImageSource value)
        {
            element.SetValue(ImageSourceProperty, value);
        }
        #endregion

        #endregion
    }
}
