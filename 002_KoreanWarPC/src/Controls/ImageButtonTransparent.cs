using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace KoreanWar.PC.Controls
{
    /// <summary>
    /// A button drawn as its content alone: transparent background, no border. Setting ImageSource
    /// replaces the content with that image.
    /// </summary>
    public class ImageButtonTransparent : Button
    {
        private const string TemplateXaml =
            "<ControlTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' TargetType='Button'>" +
            "<Border Background='Transparent' Padding='{TemplateBinding Padding}'>" +
            "<ContentPresenter Content='{TemplateBinding Content}' ContentTemplate='{TemplateBinding ContentTemplate}'" +
            " HorizontalAlignment='{TemplateBinding HorizontalContentAlignment}' VerticalAlignment='{TemplateBinding VerticalContentAlignment}' />" +
            "</Border></ControlTemplate>";

        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(ImageButtonTransparent),
                new PropertyMetadata(null, OnImageSourceChanged));

        public ImageButtonTransparent()
        {
            Template = (ControlTemplate)XamlReader.Load(TemplateXaml);
            Padding = new Thickness(8, 4, 8, 4);
            Cursor = Cursors.Hand;
        }

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        private static void OnImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
                ((ImageButtonTransparent)d).Content = new Image { Source = (ImageSource)e.NewValue, Stretch = Stretch.None };
        }
    }
}
