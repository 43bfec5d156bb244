/*
 * Checks Epub against books built in memory. It covers cover lookup from EPUB 2 meta or EPUB 3
 * manifest properties, table-of-contents text, chapter order and titles, chapter HTML with inlined
 * images, and full-text search. SampleBook is the shared fixture, and each test builds a fresh
 * one, so no state carries over between tests. The last test fixes which exception each kind of
 * bad input raises.
 */
using System.IO.Compression;
using EpubReader;
using Xunit;
using static KoreanWar.Tests.EpubBuilder;

namespace KoreanWar.Tests;

public class EpubTests
{
    /// <summary>
    /// The navPoints are nested, and the inner target is percent-encoded and carries a fragment.
    /// Chapter titles must still match "Text/chapter%201.xhtml" despite the "#s1", and the child's
    /// line must follow its parent's.
    /// </summary>
    private const string Ncx =
        "<?xml version=\"1.0\"?><!DOCTYPE ncx PUBLIC \"-//NISO//DTD ncx 2005-1//EN\" \"http://www.daisy.org/z3986/2005/ncx-2005-1.dtd\">" +
        "<ncx xmlns=\"http://www.daisy.org/z3986/2005/ncx/\" version=\"2005-1\"><navMap>" +
        "<navPoint id=\"n1\"><navLabel><text>Part One</text></navLabel><content src=\"Text/ch2.xhtml\"/>" +
        "<navPoint id=\"n2\"><navLabel><text>The Landing</text></navLabel><content src=\"Text/chapter%201.xhtml#s1\"/></navPoint>" +
        "</navPoint></navMap></ncx>";

    // Spine order (ch2, chapter 1, notes) differs from manifest order; notes has no NCX entry.
    private static Epub SampleBook()
    {
        // The zip entry name holds a real space while the manifest href is percent-encoded, so
        // hrefs must be decoded to find files. The cover meta names the manifest id "map", not a
        // path.
        using var stream = Build(
            Opf("<dc:title>War in Korea</dc:title><meta name=\"cover\" content=\"map\"/>",
                "<item id=\"ncx\" href=\"toc.ncx\" media-type=\"application/x-dtbncx+xml\"/>" +
                "<item id=\"landing\" href=\"Text/chapter%201.xhtml\" media-type=\"application/xhtml+xml\"/>" +
                "<item id=\"ch2\" href=\"Text/ch2.xhtml\" media-type=\"application/xhtml+xml\"/>" +
                "<item id=\"notes\" href=\"Text/notes.xhtml\" media-type=\"application/xhtml+xml\"/>" +
                "<item id=\"map\" href=\"Images/map.png\" media-type=\"image/png\"/>",
                "<itemref idref=\"ch2\"/><itemref idref=\"landing\"/><itemref idref=\"notes\"/>"),
            ("OEBPS/toc.ncx", Ncx),
            ("OEBPS/Text/chapter 1.xhtml", Xhtml("<p>The <b>Inch</b>on landing</p><img src=\"../Images/map.png\" alt=\"m\"/><p>INCHON &amp;\n  Seoul</p>")),
            ("OEBPS/Text/ch2.xhtml", Xhtml("<h1>Part One</h1><p>Before inchon.</p>")),
            ("OEBPS/Text/notes.xhtml", Xhtml("<p>Inch</p><p>on</p><script>var s = 'inchon';</script>")),
            ("OEBPS/Images/map.png", Png));
        // The stream is closed before the book is used: the book keeps what it needs.
        return new Epub(stream);
    }

    [Fact]
    public void Cover_ComesFromTheEpub2CoverMeta()
    {
        Assert.Equal(Convert.ToBase64String(Png), SampleBook().CoverImageBase64);
    }

    [Fact]
    public void Cover_ComesFromTheEpub3CoverImageProperty()
    {
        using var stream = Build(
            Opf("<dc:title>T</dc:title>", "<item id=\"c\" href=\"cover.png\" media-type=\"image/png\" properties=\"cover-image\"/>", ""),
            ("OEBPS/cover.png", Png));
        Assert.Equal(Convert.ToBase64String(Png), new Epub(stream).CoverImageBase64);
    }

    [Fact]
    public void Cover_IsEmptyWhenTheBookNamesNone()
    {
        using var stream = Build(Opf("", "", ""));
        Assert.Equal("", new Epub(stream).CoverImageBase64);
    }

    [Fact]
    public void TableOfContent_ListsNcxTitlesOneALineNestedAfterParent()
    {
        Assert.Equal("Part One" + Environment.NewLine + "The Landing", SampleBook().GetTableOfContentAsPlaintext());
    }

    [Fact]
    public void Chapters_FollowTheSpineWithNcxTitlesElseTheHref()
    {
        var book = SampleBook();
        Assert.Equal("War in Korea", book.Title);
        Assert.Equal(new[] { "Text/ch2.xhtml", "Text/chapter%201.xhtml", "Text/notes.xhtml" }, book.Chapters.Select(c => c.Href));
        // notes has no NCX entry, so its title falls back to its href.
        Assert.Equal(new[] { "Part One", "The Landing", "Text/notes.xhtml" }, book.Chapters.Select(c => c.Title));
    }

    [Fact]
    public void ChapterHtml_IsTheBodyWithImagesInlinedAsDataUris()
    {
        var html = SampleBook().GetChapterHtml("Text/chapter%201.xhtml");
        Assert.StartsWith("<p>The <b>Inch</b>on landing</p>", html);
        Assert.Contains("<img src=\"data:image/png;base64," + Convert.ToBase64String(Png) + "\" alt=\"m\"/>", html);
        // Neither the body tag nor its class attribute may remain in the returned HTML.
        Assert.DoesNotContain("body", html);
    }

    [Fact]
    public void ChapterHtml_IsNullForAnHrefThatIsNoChapter()
    {
        // map.png is listed in the manifest but not in the spine, so it is not a chapter.
        Assert.Null(SampleBook().GetChapterHtml("Images/map.png"));
    }

    [Fact]
    public void Search_GivesEachHitsChapterAndOrdinalWithinIt()
    {
        var hits = SampleBook().Search("InChOn");
        // Trace: ch2's "Before inchon." gives position 0. Chapter 1 gives 0 for "The Inchon
        // landing", matched across the b tags, and 1 for "INCHON". Matching ignores case,
        // positions restart in each chapter, and hits follow spine order.
        Assert.Equal(new[] { ("Text/ch2.xhtml", 0), ("Text/chapter%201.xhtml", 0), ("Text/chapter%201.xhtml", 1) },
            hits.Select(h => (h.Chapter, h.Position)));
        Assert.All(hits, h => Assert.Equal(h.Chapter, h.Filename));
    }

    [Fact]
    public void Search_MatchesVisibleTextWithEntitiesDecodedAndSpacesCollapsed()
    {
        // "INCHON &amp;\n  Seoul" reads as "INCHON & Seoul" once the entity is decoded and the
        // newline plus two spaces collapse to one space.
        Assert.Single(SampleBook().Search("inchon & seoul"));
    }

    [Fact]
    public void Search_DoesNotMatchAcrossBlocksNorInScripts()
    {
        // notes splits "Inch" and "on" across two paragraphs and has "inchon" only inside a
        // script, so neither may produce a hit.
        Assert.DoesNotContain(SampleBook().Search("inchon"), h => h.Chapter == "Text/notes.xhtml");
    }

    [Fact]
    public void Constructor_ThrowsOnAStreamThatIsNoEpub()
    {
        // Bytes that form no zip at all are expected to surface as InvalidDataException.
        Assert.Throws<InvalidDataException>(() => new Epub(new MemoryStream(new byte[] { 1, 2, 3, 4, 5 })));
        var zip = new MemoryStream();
        new ZipArchive(zip, ZipArchiveMode.Create, true).Dispose();
        zip.Position = 0;
        // A valid but empty zip has no container.xml, and the test expects that case to raise
        // FormatException.
        Assert.Throws<FormatException>(() => new Epub(zip));
    }
}
