/*
 * Writes an EPUB-shaped zip into a MemoryStream, starting with the mimetype entry and a
 * container.xml that names OEBPS/content.opf, then the caller's entries in order. Opf and Xhtml
 * build the package and chapter documents that callers pass in as entries. The stream comes back
 * rewound and still open, ready for a reader.
 */
using System.IO.Compression;
using System.Text;

namespace KoreanWar.Tests;

/// <summary>Builds small EPUB files in memory: container.xml pointing at OEBPS/content.opf, plus the given files.</summary>
internal static class EpubBuilder
{
    public static readonly byte[] Png = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 1, 2, 3 };

    private const string Container =
        "<?xml version=\"1.0\"?><container version=\"1.0\" xmlns=\"urn:oasis:names:tc:opendocument:xmlns:container\">" +
        "<rootfiles><rootfile full-path=\"OEBPS/content.opf\" media-type=\"application/oebps-package+xml\"/></rootfiles></container>";

    /// <summary>Files are (path in the zip, content): a string is stored as UTF-8, a byte[] as is.</summary>
    public static MemoryStream Build(params (string Path, object Content)[] files)
    {
        var memory = new MemoryStream();
        // leaveOpen is true so that disposing the archive, which writes the zip directory, does
        // not close the stream; a reader used before this block ends would see an incomplete zip.
        using (var zip = new ZipArchive(memory, ZipArchiveMode.Create, true))
        {
            foreach (var (path, content) in new (string, object)[] { ("mimetype", "application/epub+zip"), ("META-INF/container.xml", Container) }.Concat(files))
            {
                using var entry = zip.CreateEntry(path).Open();
                // Content that is neither byte[] nor string fails the cast, and null fails inside
                // GetBytes.
                var bytes = content as byte[] ?? Encoding.UTF8.GetBytes((string)content);
                entry.Write(bytes, 0, bytes.Length);
            }
        }
        memory.Position = 0;
        return memory;
    }

    /// <summary>
    /// The fragments are inserted verbatim, so each must be well-formed XML. Empty strings give
    /// empty elements, and the spine's toc names an "ncx" item that only some callers declare.
    /// </summary>
    public static (string, object) Opf(string metadata, string manifest, string spine) =>
        ("OEBPS/content.opf",
         "<?xml version=\"1.0\" encoding=\"utf-8\"?><package xmlns=\"http://www.idpf.org/2007/opf\" version=\"2.0\">" +
         "<metadata xmlns:dc=\"http://purl.org/dc/elements/1.1/\">" + metadata + "</metadata>" +
         "<manifest>" + manifest + "</manifest><spine toc=\"ncx\">" + spine + "</spine></package>");

    public static string Xhtml(string body) =>
        "<?xml version=\"1.0\" encoding=\"utf-8\"?><!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.1//EN\" \"http://www.w3.org/TR/xhtml11/DTD/xhtml11.dtd\">" +
        "<html xmlns=\"http://www.w3.org/1999/xhtml\"><head><title>t</title></head><body class=\"c\">" + body + "</body></html>";
}
