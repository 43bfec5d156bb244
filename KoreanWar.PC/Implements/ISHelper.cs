/*
 * Extension methods on IsolatedStorageFile that copy a file packaged with the application into
 * isolated storage under the same relative name. The copy is skipped when the target already
 * exists unless replace is true. The text copy reads the whole resource and writes it as UTF-8,
 * while the binary copy streams it in 512-byte blocks.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Resources;
using System.Text;
using System.Windows.Controls;

namespace KoreanWar.PC.Implements
{
    public static class ISHelper
    {
        public static void CopyTextFile(this IsolatedStorageFile isf, string filename, bool replace = false)
        {
            if (!isf.FileExists(filename) || replace)
                using (StreamReader sr = 
                    new StreamReader(Application.GetResourceStream(new Uri(filename, UriKind.Relative)).Stream))
                    using (IsolatedStorageFileStream fs = isf.CreateFile(filename))
                    {
                        string text = sr.ReadToEnd();
                        // The text is written as UTF-8 whatever encoding the StreamReader detected
                        // in the resource.
                        byte[] data = Encoding.UTF8.GetBytes(text);
                        fs.Write(data, 0, data.Length);
                        sr.Close();
                        fs.Close();
                    }
            
        }
        
        public static void CopyBinaryFile(this IsolatedStorageFile isf, string filename, bool replace = false)
        {
            // A name with the "/KoreanWar.PC;component/" prefix is stored, and so looked for, without it.
            if (!isf.FileExists(filename.Contains("KoreanWar.PC") ? filename.Substring(24) : filename) || replace)
                using (BinaryReader br = new BinaryReader(Application.GetResourceStream(new Uri(filename, UriKind.Relative)).Stream))
                {
                    // The prefix is stripped only after the reader is open, so the resource is
                    // opened by its full name while the stored file uses the shortened one.
                    if (filename.Contains("KoreanWar.PC"))
                        filename = filename.Substring(24);
                    // CreateFile replaces any existing file, which is what lets replace overwrite
                    // it.
                    using (IsolatedStorageFileStream fs = isf.CreateFile(filename))
                    {
                        // For a 1100-byte resource, two 512-byte blocks leave 76 bytes. Those are
                        // written last and take bytes to -436, which ends the loop. An empty
                        // resource writes zero bytes once.
                        bool doneReading = false;
                        long bytes = br.BaseStream.Length;
                        int blockSize = 512;
                        while (!doneReading)
                        {
                           
                            if (bytes < 512)
                            {
                                 blockSize = Convert.ToInt32(bytes); 
                                fs.Write(br.ReadBytes(blockSize), 0, blockSize);
                            }
                            else
                            {
                                fs.Write(br.ReadBytes(blockSize), 0, blockSize);
                            }
                            
                            bytes -= 512 ;
                            if (bytes <= 0)
                                doneReading = true;
                        }
                        br.Close();
                        fs.Close();
                    }
                }
        }

    }
}
