/*
 * Maps a bound bool to Visibility: true shows the element, and false collapses it instead of
 * hiding it while keeping its space.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace KoreanWar.PC.Converters
{
    public class BooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Visibility visibility = Visibility.Collapsed;
            // The value must be a non-null bool, because the cast throws for anything else.
            bool val = (bool)value;
            if (val)
            {
                visibility = Visibility.Visible;
            }
            else visibility = Visibility.Collapsed;
            return visibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Visibility.Collapsed;
        }
    }
}
