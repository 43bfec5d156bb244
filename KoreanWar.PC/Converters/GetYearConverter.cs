/*
 * Formats a bound DateTime as a short date in the current culture and ignores the culture
 * argument; it returns the full date, not just the year.
 */
using System;
using System.Windows.Data;

namespace KoreanWar.PC.Converters
{
    public class GetYearConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null and non-DateTime values both become an empty string, so the bound text is
            // blank.
            if (value != null)
            {
                if (value is DateTime)
                {
                    var date = (DateTime)value;
                    date = date.Date;
                    return date.ToShortDateString();
                }
                else
                    return string.Empty;
            }
            else
                return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (DateTime)value;
        }
    }
}
