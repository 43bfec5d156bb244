/*
 * Pins the fixed strings and change notifications the reader page depends on. Colour modes, font
 * sizes and margins must parse as CSS values. The page template must take exactly five format
 * arguments and close its script. EBook must notify only when a value really changes.
 */
using System.Text.RegularExpressions;
using EpubReader;
using EpubReader.Enums;
using KWEntities;
using Xunit;

namespace KoreanWar.Tests;

/// <summary>Rules the Silverlight app rests on when it builds a reader page.</summary>
public class AppRulesTests
{
    [Fact]
    public void ColorModes_AreTwoSixDigitHexColoursSplitBySemicolon()
    {
        // The pattern takes uppercase hex only: "FFFFFF;000000" passes, "ffffff;000000" fails.
        foreach (ColorMode mode in Enum.GetValues(typeof(ColorMode)))
            Assert.Matches("^[0-9A-F]{6};[0-9A-F]{6}$", mode.GetStringValue());
    }

    [Fact]
    public void FontSizesAndMargins_AreCssLengths()
    {
        var values = Enum.GetValues(typeof(FontSizes)).Cast<FontSizes>().Select(v => v.GetStringValue())
            .Concat(Enum.GetValues(typeof(Margins)).Cast<Margins>().Select(v => v.GetStringValue()));
        Assert.All(values, v => Assert.Matches("^[0-9]+px$", v));
    }

    [Fact]
    public void HtmlTemplate_TakesFiveFormatArgumentsAndTheScriptIsClosed()
    {
        var page = string.Format(HtmlRenderor._HtmlTemplate, "<t0>", "<t1>", "<t2>", "<t3>", "<t4>");
        Assert.All(new[] { "<t0>", "<t1>", "<t2>", "<t3>", "<t4>" }, a => Assert.Contains(a, page));
        // A doubled brace such as "{{0}}" survives formatting as "{0}", so this catches a
        // placeholder that was escaped by mistake.
        Assert.DoesNotMatch(@"\{\d\}", page);
        Assert.EndsWith("</script>", HtmlRenderor.JSMethods.TrimEnd());
    }

    [Fact]
    public void EBook_RaisesPropertyChangedOnlyOnAChange()
    {
        var book = new EBook();
        var raised = new List<string>();
        book.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

        book.Name = "Inchon";
        // This is a separate string instance with equal text, so the absence of an event here
        // shows the setter compares by value, not by reference.
        book.Name = new string("Inchon".ToCharArray());
        book.InsertedAt = null;
        book.InsertedAt = new DateTime(1950, 9, 15);
        book.ServerBookID = 0;

        Assert.Equal(new[] { "Name", "InsertedAt" }, raised);
    }
}
