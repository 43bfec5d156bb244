/*
 * Loads an image bundled in the KoreanWar.PC assembly from a bound relative path, and falls back
 * to the KW60 logo when the value is null or not a string.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace KoreanWar.PC.Converters
{
    public class ImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                if (value is string)
                {
                    var image = new BitmapImage();
                    // The string is appended to the component root, so "images/map.png" opens
                    // "/KoreanWar.PC;component/images/map.png". The path must name an existing
                    // resource.
                    using (var stream = Application.GetResourceStream(new Uri("/KoreanWar.PC;component/" + value.ToString(), UriKind.Relative))
                    .Stream)
                    {
                        image.SetSource(stream);
                        stream.Close();
                        stream.Dispose();
                        return image;
                    }
                }
            }
            return DefaultImage();
        }

        /// <summary>
        /// This is the same bundled logo that the e-book cover converter shows when no cover is
        /// found.
        /// </summary>
        private BitmapImage DefaultImage()
        {
            var image = new BitmapImage();
            using (var stream = Application.GetResourceStream(new Uri("/KoreanWar.PC;component/images/KW60_logo.png", UriKind.Relative))
            .Stream)
            {
                image.SetSource(stream);
                stream.Close();
                stream.Dispose();
            }
            return image;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return new MemoryStream();
        }
    }
}
