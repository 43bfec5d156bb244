using EpubReader;
using Jint;
using Xunit;

namespace KoreanWar.Tests;

/// <summary>The reader page's script (HtmlRenderor.JSMethods), run on a small page of plain objects.</summary>
public class ReaderScriptTests
{
    // What the script touches of a standard-selection browser: messages to the host are recorded,
    // inserted elements are kept by id and removed through their parent.
    const string Page = @"
var notified = [], elements = {};
var window = { external: { notify: function (m) { notified.push(m); } }, pageXOffset: 0, pageYOffset: 0,
    getSelection: function () { return { getRangeAt: function () { return { insertNode: function (n) { elements[n.id] = n; } }; } }; } };
var document = { body: { scrollTop: 40, scrollHeight: 900 },
    createElement: function () { return { parentNode: { removeChild: function (n) { delete elements[n.id]; } } }; },
    getElementById: function (id) { return elements[id] || null; } };
var rangy = { deserializeSelection: function () { } };
";

    static Engine Run(string script)
    {
        var engine = new Engine();
        engine.Execute(Page + HtmlRenderor.JSMethods.Replace("</script>", "") + script);
        return engine;
    }

    [Fact]
    public void HorizontalScroll_ReportsReadingProgressAsTotalAndPosition()
    {
        var engine = Run("scrollFunc(); window.pageXOffset = 30; notified = []; scrollFunc();");

        Assert.Equal("Percent:900;40", engine.Evaluate("notified.join('|')").AsString());
    }

    [Theory]
    [InlineData("0/1:2,0/1:9{ab12}")]
    [InlineData("0/1:2,0/1:9{ab12};;;7")]
    public void DeletingANote_RemovesTheNoteImageThatApplyAllNotesInserted(string bookmark)
    {
        var engine = Run("ApplyAllNotes('0/1:2,0/1:9{ab12};;;7'); var before = Object.keys(elements).length; DeleteSelectedTextAndNotes('" + bookmark + "');");

        Assert.Equal(1, engine.Evaluate("before").AsNumber());
        Assert.Equal(0, engine.Evaluate("Object.keys(elements).length").AsNumber());
    }
}
