/*
 * Replaces the button's default look with a template built from a XAML string, so only its content
 * is drawn on a transparent, borderless surface. The constructor installs that template and sets
 * default padding and a hand cursor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace KoreanWar.PC.Controls
{
    /// <summary>
    /// A button drawn as its content alone: transparent background, no border.
    /// </summary>
    public class ImageButtonTransparent : Button
    {
        /// <summary>
        /// A Transparent brush, unlike no background, still takes hit tests, so clicks in the
        /// padding around the content still reach the button.
        /// </summary>
        private const string TemplateXaml =
            "<ControlTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' TargetType='Button'>" +
            "<Border Background='Transparent' Padding='{TemplateBinding Padding}'>" +
            "<ContentPresenter Content='{TemplateBinding Content}' ContentTemplate='{TemplateBinding ContentTemplate}'" +
            " HorizontalAlignment='{TemplateBinding HorizontalContentAlignment}' VerticalAlignment='{TemplateBinding VerticalContentAlignment}' />" +
            "</Border></ControlTemplate>";

        public ImageButtonTransparent()
        {
            // XamlReader.Load parses the string on every construction, so each instance gets its
            // own template object.
            Template = (ControlTemplate)XamlReader.Load(TemplateXaml);
            // Sets 8 left and right, 4 top and bottom; the border picks this up through the
            // Padding TemplateBinding.
            Padding = new Thickness(8, 4, 8, 4);
            Cursor = Cursors.Hand;
        }
    }
}
