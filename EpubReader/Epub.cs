using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
#if SILVERLIGHT
using System.Windows;
using System.Windows.Resources;
#else
using System.IO.Compression;
#endif

namespace EpubReader
{
    /// <summary>
    /// An EPUB book, read whole at construction: META-INF/container.xml, the OPF (title, manifest,
    /// spine, cover), the NCX table of contents, the spine documents and the images. The stream may
    /// be closed afterwards. Chapter documents are not XML-parsed (they may carry DTDs or be loose
    /// HTML); their body, images and text are taken with regular expressions.
    /// </summary>
    public class Epub : IDisposable
    {
        private static readonly Regex BodyRegex = new Regex(@"<body\b[^>]*>(.*)</body\s*>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex ImgSrcRegex = new Regex(@"(<img\b[^>]*?\bsrc\s*=\s*)(""|')(.*?)\2", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex HiddenRegex = new Regex(@"<!--.*?-->|<(script|style)\b[^>]*>.*?</\1\s*>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        // Tags that break the text into blocks: the browser's find does not match across them.
        private static readonly Regex BlockTagRegex = new Regex(@"</?(p|div|h[1-6]|br|hr|li|ul|ol|dl|dt|dd|table|tr|td|th|blockquote|pre)\b[^>]*>", RegexOptions.IgnoreCase);
        private static readonly Regex TagRegex = new Regex(@"<[^>]*>");
        private static readonly Regex EntityRegex = new Regex(@"&(#[xX][0-9a-fA-F]+|#[0-9]+|[a-zA-Z]+);");
        private static readonly Regex SpaceRegex = new Regex(@"\s+");

        private string _title = string.Empty;
        private string _coverImageBase64 = string.Empty;
        private List<Chapter> _chapters = new List<Chapter>();
        private List<string> _tocTitles = new List<string>();
        // Spine documents by href: their text, and their path in the zip (img src values are relative to it).
        private Dictionary<string, string> _documents = new Dictionary<string, string>();
        private Dictionary<string, string> _documentPaths = new Dictionary<string, string>();
        // Images by path in the zip, as data: URIs.
        private Dictionary<string, string> _images = new Dictionary<string, string>();

        public Epub(Stream stream)
        {
            Func<string, byte[]> read = OpenZip(stream);

            byte[] container = read("META-INF/container.xml");
            if (container == null)
                throw new FormatException("Not an EPUB: META-INF/container.xml is missing.");
            XElement rootfile = ByName(LoadXml(container), "rootfile").FirstOrDefault();
            string opfPath = rootfile == null ? string.Empty : Resolve(string.Empty, Attr(rootfile, "full-path"));
            byte[] opfData = read(opfPath);
            if (opfData == null)
                throw new FormatException("Not an EPUB: the package document is missing.");
            XDocument opf = LoadXml(opfData);
            string opfFolder = Folder(opfPath);

            XElement title = ByName(opf, "title").FirstOrDefault();
            if (title != null)
                this._title = title.Value.Trim();

            List<XElement> items = ByName(opf, "item").ToList();
            Dictionary<string, XElement> manifest = new Dictionary<string, XElement>();
            foreach (XElement item in items)
            {
                manifest[Attr(item, "id")] = item;
                string mediaType = Attr(item, "media-type");
                if (mediaType.StartsWith("image/", StringComparison.OrdinalIgnoreCase))
                {
                    string path = Resolve(opfFolder, Attr(item, "href"));
                    byte[] image = read(path);
                    if (image != null)
                        this._images[path] = "data:" + mediaType + ";base64," + Convert.ToBase64String(image);
                }
            }

            // The cover: EPUB 3 marks its manifest item, EPUB 2 names the item's id in a meta.
            XElement cover = items.FirstOrDefault(i => (" " + Attr(i, "properties") + " ").Contains(" cover-image "));
            if (cover == null)
            {
                XElement meta = ByName(opf, "meta").FirstOrDefault(m => Attr(m, "name") == "cover");
                if (meta != null)
                    manifest.TryGetValue(Attr(meta, "content"), out cover);
            }
            if (cover != null)
            {
                byte[] image = read(Resolve(opfFolder, Attr(cover, "href")));
                if (image != null)
                    this._coverImageBase64 = Convert.ToBase64String(image);
            }

            // The NCX: named by the spine's toc attribute, else found by its media type. Its
            // navPoints come in document order, each before the ones nested in it.
            XElement spine = ByName(opf, "spine").FirstOrDefault();
            XElement ncxItem;
            if (spine == null || !manifest.TryGetValue(Attr(spine, "toc"), out ncxItem))
                ncxItem = items.FirstOrDefault(i => Attr(i, "media-type") == "application/x-dtbncx+xml");
            List<KeyValuePair<string, string>> tocEntries = new List<KeyValuePair<string, string>>();
            if (ncxItem != null)
            {
                string ncxPath = Resolve(opfFolder, Attr(ncxItem, "href"));
                byte[] ncx = read(ncxPath);
                if (ncx != null)
                {
                    foreach (XElement point in ByName(LoadXml(ncx), "navPoint"))
                    {
                        XElement label = point.Elements().FirstOrDefault(e => e.Name.LocalName == "navLabel");
                        XElement content = point.Elements().FirstOrDefault(e => e.Name.LocalName == "content");
                        string text = label == null ? string.Empty : label.Value.Trim();
                        this._tocTitles.Add(text);
                        if (content != null)
                            tocEntries.Add(new KeyValuePair<string, string>(Resolve(Folder(ncxPath), Attr(content, "src")), text));
                    }
                }
            }

            foreach (XElement itemref in ByName(opf, "itemref"))
            {
                XElement item;
                if (!manifest.TryGetValue(Attr(itemref, "idref"), out item))
                    continue;
                string href = Attr(item, "href");
                string path = Resolve(opfFolder, href);
                byte[] document = read(path);
                if (document == null || this._documents.ContainsKey(href))
                    continue;
                this._documents[href] = ReadText(document);
                this._documentPaths[href] = path;

                Chapter chapter = new Chapter();
                chapter.Href = href;
                chapter.Title = href;
                foreach (KeyValuePair<string, string> entry in tocEntries)
                {
                    if (entry.Key == path)
                    {
                        chapter.Title = entry.Value;
                        break;
                    }
                }
                this._chapters.Add(chapter);
            }
        }

        public string Title
        {
            get { return this._title; }
        }

        /// <summary>
        /// The spine documents in reading order.
        /// </summary>
        public List<Chapter> Chapters
        {
            get { return this._chapters; }
        }

        /// <summary>
        /// The cover image's bytes in Base64, "" when the book names no cover.
        /// </summary>
        public string CoverImageBase64
        {
            get { return this._coverImageBase64; }
        }

        /// <summary>
        /// The NCX titles, one a line, in NCX order (nested entries after their parent).
        /// </summary>
        public string GetTableOfContentAsPlaintext()
        {
            return string.Join(Environment.NewLine, this._tocTitles.ToArray());
        }

        /// <summary>
        /// The inner HTML of the chapter's body, with every img src that points at an image of the
        /// book replaced by a data: URI; null when href is not a chapter's href.
        /// </summary>
        public string GetChapterHtml(string href)
        {
            string document;
            if (href == null || !this._documents.TryGetValue(href, out document))
                return null;
            string folder = Folder(this._documentPaths[href]);
            return ImgSrcRegex.Replace(Body(document), delegate(Match m)
            {
                string uri;
                if (!this._images.TryGetValue(Resolve(folder, m.Groups[3].Value), out uri))
                    return m.Value;
                return m.Groups[1].Value + m.Groups[2].Value + uri + m.Groups[2].Value;
            });
        }

        /// <summary>
        /// Every case-insensitive hit of text in the visible text of the chapters, in reading
        /// order. Hits do not overlap, as with the browser's find.
        /// </summary>
        public List<SearchContent> Search(string text)
        {
            List<SearchContent> hits = new List<SearchContent>();
            if (string.IsNullOrEmpty(text))
                return hits;
            foreach (Chapter chapter in this._chapters)
            {
                int count = CountHits(this._documents[chapter.Href], text);
                for (int position = 0; position < count; position++)
                {
                    SearchContent hit = new SearchContent();
                    hit.Chapter = chapter.Href;
                    hit.Filename = chapter.Href;
                    hit.Position = position;
                    hits.Add(hit);
                }
            }
            return hits;
        }

        public void Dispose()
        {
            this._chapters.Clear();
            this._tocTitles.Clear();
            this._documents.Clear();
            this._documentPaths.Clear();
            this._images.Clear();
        }

        /// <summary>
        /// Gives a function that reads one entry of the zip whole, or returns null when the zip has
        /// no such entry. A stream that is no zip throws here (on .NET) or gives no entries.
        /// </summary>
        private static Func<string, byte[]> OpenZip(Stream zip)
        {
#if SILVERLIGHT
            StreamResourceInfo package = new StreamResourceInfo(zip, null);
            return delegate(string path)
            {
                StreamResourceInfo entry = Application.GetResourceStream(package, new Uri(path, UriKind.Relative));
                if (entry == null)
                    return null;
                using (Stream stream = entry.Stream)
                    return ReadAll(stream);
            };
#else
            // Read mode leaving the caller's stream open: the archive holds nothing else to dispose.
            ZipArchive archive = new ZipArchive(zip, ZipArchiveMode.Read, true);
            return delegate(string path)
            {
                ZipArchiveEntry entry = archive.GetEntry(path);
                if (entry == null)
                    return null;
                using (Stream stream = entry.Open())
                    return ReadAll(stream);
            };
#endif
        }

        private static byte[] ReadAll(Stream stream)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                byte[] buffer = new byte[8192];
                int count;
                while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                    memory.Write(buffer, 0, count);
                return memory.ToArray();
            }
        }

        /// <summary>
        /// Text of a document, decoded as its byte order mark says, else as UTF-8.
        /// </summary>
        private static string ReadText(byte[] data)
        {
            using (StreamReader reader = new StreamReader(new MemoryStream(data), Encoding.UTF8, true))
                return reader.ReadToEnd();
        }

        private static XDocument LoadXml(byte[] data)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Ignore;
            using (XmlReader reader = XmlReader.Create(new MemoryStream(data), settings))
                return XDocument.Load(reader);
        }

        /// <summary>
        /// Descendants by local name, whatever their namespace (OPF, NCX and Dublin Core).
        /// </summary>
        private static IEnumerable<XElement> ByName(XContainer container, string localName)
        {
            return container.Descendants().Where(e => e.Name.LocalName == localName);
        }

        private static string Attr(XElement element, string name)
        {
            return (string)element.Attribute(name) ?? string.Empty;
        }

        /// <summary>
        /// The folder part of a zip path, with its trailing '/', or "" at the root.
        /// </summary>
        private static string Folder(string path)
        {
            return path.Substring(0, path.LastIndexOf('/') + 1);
        }

        /// <summary>
        /// The zip path of an href relative to folder: the #fragment dropped, %-escapes undone,
        /// "." and ".." segments applied.
        /// </summary>
        private static string Resolve(string folder, string href)
        {
            int hash = href.IndexOf('#');
            if (hash >= 0)
                href = href.Substring(0, hash);
            List<string> parts = new List<string>();
            foreach (string part in (folder + Uri.UnescapeDataString(href)).Split('/'))
            {
                if (part == "..")
                {
                    if (parts.Count > 0)
                        parts.RemoveAt(parts.Count - 1);
                }
                else if (part.Length > 0 && part != ".")
                    parts.Add(part);
            }
            return string.Join("/", parts.ToArray());
        }

        private static string Body(string document)
        {
            Match body = BodyRegex.Match(document);
            return body.Success ? body.Groups[1].Value : document;
        }

        /// <summary>
        /// How often text stands in the document's visible text, ignoring case, one hit after
        /// another: the hits the page script's FindTextByPosition numbers from 0. The content
        /// search of the encyclopedia articles counts its hits with it too.
        /// </summary>
        public static int CountHits(string document, string text)
        {
            string visible = VisibleText(document);
            int count = 0;
            for (int index = visible.IndexOf(text, StringComparison.OrdinalIgnoreCase); index >= 0; index = visible.IndexOf(text, index + text.Length, StringComparison.OrdinalIgnoreCase))
                count++;
            return count;
        }

        /// <summary>
        /// The text a browser shows for a document's body: comments, scripts and styles dropped,
        /// block tags as a space, other tags removed, entities decoded, white space collapsed.
        /// </summary>
        private static string VisibleText(string document)
        {
            string text = HiddenRegex.Replace(Body(document), string.Empty);
            text = BlockTagRegex.Replace(text, " ");
            text = TagRegex.Replace(text, string.Empty);
            text = EntityRegex.Replace(text, DecodeEntity);
            return SpaceRegex.Replace(text, " ");
        }

        private static string DecodeEntity(Match m)
        {
            string name = m.Groups[1].Value;
            switch (name)
            {
                case "amp": return "&";
                case "lt": return "<";
                case "gt": return ">";
                case "quot": return "\"";
                case "apos": return "'";
                case "nbsp": return " ";
            }
            int code = 0;
            bool parsed = false;
            if (name.StartsWith("#x", StringComparison.OrdinalIgnoreCase))
                parsed = int.TryParse(name.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code);
            else if (name[0] == '#')
                parsed = int.TryParse(name.Substring(1), NumberStyles.None, CultureInfo.InvariantCulture, out code);
            // Characters beyond the BMP are left encoded; they hardly occur in book text.
            if (parsed && code > 0 && code <= 0xFFFF)
                return ((char)code).ToString();
            return m.Value;
        }
    }
}
