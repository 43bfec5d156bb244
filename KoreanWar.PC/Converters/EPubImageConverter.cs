/*
 * Turns a bound e-book path into a cover image. Convert keeps only the last path segment and drops
 * its extension, then looks for cover.png in the folder of that name under App.EPubFolder in the
 * application's isolated storage. OpenImage reads that file as base64 text, decodes it and loads
 * the bytes into a BitmapImage. If the value isn't a string, the file is missing or empty, or
 * reading or decoding fails, DefaultImage supplies the bundled KW60 logo.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace KoreanWar.PC.Converters
{
    public class EPubImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                if (value is string)
                {
                    var image = value.ToString();
                    // For "books/hanguk.epub" this leaves "hanguk.epub", and the next two lines
                    // build App.EPubFolder + "/hanguk/cover.png". The segment is expected to carry
                    // an extension.
                    image = image.Substring(image.LastIndexOf('/') + 1);
                    var imageFolder = App.EPubFolder + "/" + image.Substring(0, image.LastIndexOf("."));
                    var fileName = imageFolder + "/cover.png";
                    return OpenImage(fileName);
                }
            }
            return DefaultImage();
        }

        private BitmapImage OpenImage(string fileName)
        {
            using (IsolatedStorageFile isolatedStorageFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (isolatedStorageFile.FileExists(fileName))
                {
                    // Any exception while opening, decoding or loading the file falls through to
                    // the default image below.
                    try
                    {
                        using (var isolatedStorageFileStream = new IsolatedStorageFileStream(fileName, FileMode.OpenOrCreate, FileAccess.Read, isolatedStorageFile))
                        {
                            using (var sr = new StreamReader(isolatedStorageFileStream))
                            {
                                // The stored cover is base64 text rather than raw image bytes, so
                                // it is read as a string and decoded before use.
                                var base64string = sr.ReadToEnd();
                                if (!string.IsNullOrEmpty(base64string))
                                {
                                    var imageBytes = System.Convert.FromBase64String(base64string);
                                    using (var ms = new MemoryStream(imageBytes))
                                    {
                                        var image = new BitmapImage();
                                        image.SetSource(ms);
                                        ms.Close();
                                        ms.Dispose();
                                        return image;
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            return DefaultImage();
        }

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
