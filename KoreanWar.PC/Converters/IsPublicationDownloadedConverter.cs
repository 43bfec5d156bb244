/*
 * Binding converter that turns a publication file name into a Visibility, based on whether that
 * file is already in the application's isolated storage. Convert trims the name to its last path
 * segment and IsFileExist looks it up. A converter parameter of "0" inverts the answer, so one
 * control can show when the file is present and another when it is absent.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Data;
using System.Globalization;
using System.IO.IsolatedStorage;

namespace KoreanWar.PC.Converters
{
    public class IsPublicationDownloadedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            // Null, non-string or empty values stay Collapsed and so count as not downloaded.
            Visibility visibility = Visibility.Collapsed ;

            if (value != null)
            {
                if (value is string) //EPub Filename
                {
                    if (!string.IsNullOrEmpty( value.ToString()))
                    {
                        // Keeps the part after the last '/', or the whole name when it has none.
                        string fileName = value.ToString().Substring(value.ToString().LastIndexOf('/') + 1);
                        visibility = IsFileExist(fileName);
                    }
                }
            }
            
            // For example, with parameter "0" a missing file returns Visible.
            if (parameter.Equals("0"))
            {
                if (visibility.Equals(Visibility.Collapsed))
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
            else
                return visibility;

        }


        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Visibility.Collapsed;
        }


        Visibility IsFileExist(string fileName)
        {
            using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                fileName = fileName.Substring(fileName.LastIndexOf('/') + 1);
                // Non-PDF files are looked for in a folder named after the file without its
                // extension: "a/war.epub" gives EPubFolder/war/war.epub.
                string _dir = App.EPubFolder + "/" + fileName.Substring(0, fileName.LastIndexOf("."));
                string filepath = _dir + "/" + fileName;

                // Only a lowercase "pdf" extension is looked for by its bare name at the store
                // root. If it is not found there, the directory check below still runs, now with
                // that bare name as the path.
                if (fileName.Substring(fileName.LastIndexOf('.') + 1) == "pdf")
                {
                    filepath = fileName;
                    try
                    {
                        
                        if (storage.FileExists(filepath))
                            return Visibility.Visible;
                    }
                    catch (Exception ex)
                    {
                    }
                }


                if (storage.DirectoryExists(_dir))
                {

                    // An exception from FileExists is swallowed, and the file then counts as
                    // absent.
                    try
                    {
                        
                        if (storage.FileExists(filepath))
                            return Visibility.Visible;
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }

            return Visibility.Collapsed;
        }
    }

}
