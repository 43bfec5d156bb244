/*
 * Converter that ignores the bound value and returns the parameter followed by a running number.
 * It keeps separate counts for "BookMark", "Highlight" and every other parameter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Data;
using System.Globalization;

namespace KoreanWar.PC.Converters
{
    public class ReturnCounter : IValueConverter
    {
        /// <summary>
        /// The counts belong to the converter instance and are never reset, so each number is how
        /// many conversions that instance has done for that parameter: the third "Highlight" call
        /// returns "Highlight 3".
        /// </summary>
        int Counter = 0;
        int HighlightCount = 0;
        int BookmarkCount = 0;
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter.ToString() == "BookMark")
            {
                
            BookmarkCount++;
            return parameter + " " +   BookmarkCount.ToString();
            }
            else if (parameter.ToString() == "Highlight")
            {
                HighlightCount++;
                return parameter + " " + HighlightCount.ToString();
            }
            else
            {
                Counter++;
                return parameter + " " + Counter.ToString();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
