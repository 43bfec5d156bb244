/*
 * Supplies the text from which a hosted browser page is built: an HTML skeleton with numbered
 * slots, and one long script string that runs inside the page. The script tracks the reader's
 * selection, paints highlights and note icons, runs text search, and watches scrolling. It reports
 * each event to the host as a plain string through window.external.notify, and the host answers by
 * calling the script's functions by name. The only state shared between calls lives in page
 * globals: selection1, selection2, Count, content and div. It is lost whenever the page reloads.
 */
using System;
using System.Linq;
using System.Xml.XPath;

namespace EpubReader
{
    /// <summary>
    /// Holds the two text pieces a hosted browser page is built from: a page skeleton with numbered
    /// placeholders, and the script that reports selections, notes, search hits and scroll position
    /// back to the host through window.external.notify. Both are public static mutable fields, so
    /// any assignment to them changes every page built afterwards. The host tells messages apart
    /// only by their text, so the prefixes and separators listed on JSMethods act as a wire format,
    /// and the host side must change together with them.
    /// </summary>
    public static class HtmlRenderor
    {

        /// <summary>
        /// The placeholders are not in order: {0} is the title, {1} and {4} both go inside the
        /// head, {2} comes right after the head, and {3} comes before the closing body tag. The
        /// template writes the closing body tag but never the opening one, so whatever fills {2}
        /// must supply the opening body tag, or the content in {3} sits outside any body. If the
        /// text is filled through string.Format, any literal brace added here must be doubled, and
        /// every index from 0 to 4 needs an argument or formatting throws. The leading space and
        /// line breaks come before the html tag, and the page still parses with them.
        /// </summary>
        public static string _HtmlTemplate = " \r\n            <html>\r\n" +
                                 "\t\t\t   <head>\r\n" +
                                 "\t\t\t\t  <title>{0}</title>\r\n" +
                                 "\t\t\t\t  {1}       \r\n" +
                                 "                    {4}             \r\n" +
                                 "\t\t\t   </head>\r\n" +
                                 "\t\t\t   {2}\r\n" +
                                 "\t\t\t\t  {3}    \r\n" +
                                 "                </body>\r\n" +
                                 "\t\t\t</html>";

        /// <summary>
        /// The whole script is one C# verbatim string, so every double quote inside the JavaScript
        /// is written as two double quotes, and the page receives a single one. The text ends with
        /// a closing script tag but opens none, so whatever inserts it into the template must write
        /// the opening script tag. The page must also load the rangy library before window.onload
        /// runs, because this script calls rangy.init, rangy.getSelection, rangy.serializeSelection
        /// and rangy.deserializeSelection without defining them.
        /// </summary>
        public static string JSMethods = @"  

         
var selection1, selection2;
 function onMouseUp() {

          if (window.getSelection) {
                if (window.getSelection().rangeCount > 0) {
	            var range = window.getSelection().getRangeAt(0);
	            if (range != null ) {
                    if(range != """"){
                        var selObj = rangy.getSelection();
		                var se = rangy.serializeSelection(selObj, true);
	                    selection1 = se;
                        selection2=range.cloneRange();  
                       
                    }
	            }
            }        
          }
        }
	
     



            window.onload=function() {
            if(window != null)
             if(window.external != null){
            
                if (window.getSelection) {
                    rangy.init();
                }
                window.external.notify('window.onload');
            }
            else
                location.reload();
            }
           
            function ReloadPage(){
                location.reload();
            }

            function keyPress(e){
                if(window.external != null)
                    window.external.notify('keynum:' + e.keyCode);
            }

    function getSafeRanges(dangerous) {
        var a = dangerous.commonAncestorContainer;
        // Starts -- Work inward from the start, selecting the largest safe range
        var s = new Array(0), rs = new Array(0);
        if (dangerous.startContainer != a)
            for(var i = dangerous.startContainer; i != a; i = i.parentNode)
                s.push(i);
        if (0 < s.length) for(var i = 0; i < s.length; i++) {
        var xs = document.createRange();
        if (i) {
            xs.setStartAfter(s[i-1]);
            xs.setEndAfter(s[i].lastChild);
        }
        else {
            xs.setStart(s[i], dangerous.startOffset);
            xs.setEndAfter(
                (s[i].nodeType == Node.TEXT_NODE)
                ? s[i] : s[i].lastChild
            );
        }
        rs.push(xs);
    }

    // Ends -- basically the same code reversed
    var e = new Array(0), re = new Array(0);
    if (dangerous.endContainer != a)
        for(var i = dangerous.endContainer; i != a; i = i.parentNode)
            e.push(i)
    ;
    if (0 < e.length) for(var i = 0; i < e.length; i++) {
        var xe = document.createRange();
        if (i) {
            xe.setStartBefore(e[i].firstChild);
            xe.setEndBefore(e[i-1]);
        }
        else {
            xe.setStartBefore(
                (e[i].nodeType == Node.TEXT_NODE)
                ? e[i] : e[i].firstChild
            );
            xe.setEnd(e[i], dangerous.endOffset);
        }
        re.unshift(xe);
    }

    // Middle -- the uncaptured middle
    if ((0 < s.length) && (0 < e.length)) {
        var xm = document.createRange();
        xm.setStartAfter(s[s.length - 1]);
        xm.setEndBefore(e[e.length - 1]);
    }
        else {
            return [dangerous];
        }

        // Concat
        rs.push(xm);
        response = rs.concat(re);    

        // Send to Console
        return response;
    }
    function highlightRange(range) {
        var newNode = document.createElement(""div"");
        newNode.setAttribute(""style"",""background-color: yellow; display: inline;"");
        newNode.setAttribute(""class"",""HighlightedText"");

        range.surroundContents(newNode);
    }
           var imgData = 'data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAABgAAAAYCAYAAADgdz34AAAACXBIWXMAAAsTAAALEwEAmpwYAAAABGdBTUEAALGOfPtRkwAAACBjSFJNAAB6JQAAgIMAAPn/AACA6QAAdTAAAOpgAAA6mAAAF2+SX8VGAAAEy0lEQVR42mI0UuLVX11vsvYPK68ww38mBgaG/wzkA0YGLvZfDNsPPFicNuVaHkgEIIBY/v78IS+qrq/Mq8TBwPD5GVANKwXm/2VgENBmYD623BImBBBALAwM/xj/MfAw/H93h+H/2wsMDMxc5Fvw/wcDE5cOMAxY/sCEAAKIBWwxUOL3P3GGX3/VgTx2Ciz4xcDzlxEYUHDzGQACiAUUbv///WVgExBgYGOSYGBgoiCIQAazMgPNQ8QjQACxwCKH4dt9BoZPd4BBxEGBBT8ZGHhlgMYxw0UAAghqwT+gy4FBw8IDocmOZKDvGRlRUiJAALGABYBBxPAfaCsjC4rtpANQmvmPYgFAAEF98B9qMzMUk+uDf5DQ+I+wACCAwJEMjBWIBUwU+oDxP8QsJAAQQIg4ALmckZk4C2AOBDkKhsGACZJgkABAALHA1EEMZiEuiEDqWVjBQfH+x1eGn/8grmZn/s8gyMzEwM7EAlcKEEAsIMX//gDT7z924iIZ5Ho2dqDBnxm237/McPYzE8N3Bl6wFCfjJwaX9+8YPv388hemHCCAWJhZWYFF0FMGXjE5BmZuoMK//6GR9B+SIv78RQQBSJyVjeHpl/cMUy8fYWAXN2QwUhRk+PL7HViah1WJ4dq7TwxnxM9IcEsxKHx9xvAAIIBYQOawcrIzPL72nOHX9y+QIAIlKiZGBgllMQZeYWDe+AONOKDYf2A4r79zkYFDUo9BQfI7w7knexi81drB0ltvVTLoy9gwOLh7Kr/6sb7sxKw/OQABxAQy8P/fjwxM/18ziIh8YZBX/8kgbyTMwCfOz/D+2UdwcMAjn5WT4ea7FwzPmQQYxIQ/Mpx+vJfhxZcfDNoSnmAMYp9+tIeBnfUlg7WlUTQjF4MhQACxgOKHnZMFaA4nw+d3PxjYOH4z8PC/Y2BjZWH4yQSLF2iQMrMxvPzxj+H133cM4v//MHioVAGjkJuBk0UALB2t3wr04VeGOx9XMLCy8/ABU6w0QAABdQM1M7Ex8AiyMvz+BdT88icDM8tXBobfoLCXQct8zAwsjBwMn37dBRokxuCsVMbAwcIPj38vtSqGH38+Mtw+v4Dh448XoBBlAgggFkh4szEws/IycAv8AYf/25e/GP7//snAyMMCCaIff+AWsAF98e/vX4Yff18w9J+UBxrEyJBndggsO+mUHQM/O7A2YP3E8PMPMLaYGP4BBBDQhP+MHFzcDCyCIgygqoaDg5Xhy/sPDF/fszCwAoven28+MbAL8UNSEDMrg7asNIP6C3mG998eMojwAOPoFzBqgA6EJIIPwKCBJLzHdxmu//3OcAcggFj+MzH9fHjr2U/mR2+Y//3+/f//f1B4/wXmeKD1754xvLr3iIGNjxuadIEhDrRE750Qw5ZvT1iFdP4yANMCw67HMWDzQWxQvrpxi+H3pS0Ms769YbgJEECMzMyMIrqy3DYqEhwSP/8w/GGEZGtgsEFzFdBgUJAwwAsDRgbm/6y/70q/M1Bw+h2mb8ggxQwt4f8Cq4Mblxiend3IMP/uXoZ+oNBbgABihBYgoLxNalXGKajEYCEgx+ANNIEXWqR9/vCQYev7+wxHgbyPIBGAAGKkoPAHOYwNimHJDOTVX5CqDVIkAgQYABKCeGTNdofFAAAAAElFTkSuQmCC';
           var LoaderimgData = 'data:image/gif;base64,R0lGODlhQgBCAPMAAP///wAAAExMTHp6etzc3KCgoPj4+BwcHMLCwgAAAAAAAAAAAAAAAAAAAAAAAAAAACH/C05FVFNDQVBFMi4wAwEAAAAh/hpDcmVhdGVkIHdpdGggYWpheGxvYWQuaW5mbwAh+QQJCgAAACwAAAAAQgBCAAAE/xDISau9VBzMu/8VcRTWsVXFYYBsS4knZZYH4d6gYdpyLMErnBAwGFg0pF5lcBBYCMEhR3dAoJqVWWZUMRB4Uk5KEAUAlRMqGOCFhjsGjbFnnWgliLukXX5b8jUUTEkSWBNMc3tffVIEA4xyFAgCdRiTlWxfFl6MH0xkITthfF1fayxxTaeDo5oUbW44qaBpCJ0tBrmvprc5GgKnfqWLb7O9xQQIscUamMJpxC4pBYxezxi6w8ESKU3O1y5eyts/Gqrg4cnKx3jmj+gebevsaQXN8HDJyy3J9OCc+AKycCVQWLZfAwqQK5hPXR17v5oMWMhQEYKLFwmaQTDgl5OKHP8cQjlGQCHIKftOqlzJsqVLPwJiNokZ86UkjDg5emxyIJHNnDhtCh1KtGjFkt9WAgxZoGNMny0RFMC4DyJNASZtips6VZkEp1P9qZQ3VZFROGLPfiiZ1mDKHBApwisZFtWkmNSUIlXITifWtv+kTl0IcUBSlgYEk2tqa9PhZ2/Fyd3UcfIQAwXy+jHQ8R0+zHVHdQZ8A7RmIZwFeN7TWMpS1plJsxmNwnAYqc4Sx8Zhb/WPyqMynwL9eMrpQwlfTOxQco1gx7IvOPLNmEJmSbbrZf3c0VmRNUVeJZe0Gx9H35x9h6+HXjj35dgJfYXK8RTd6B7K1vZO/3qFi2MV0cccemkkhJ8w01lA4ARNHegHUgpCBYBUDgbkHzwRAAAh+QQJCgAAACwAAAAAQgBCAAAE/xDISau9VAjMu/8VIRTWcVjFYYBsSxFmeVYm4d6gYa5U/O64oGQwsAwOpN5skipWiEKPQXBAVJq0pYTqnCB8UU5KwJPAVEqK7mCbrLvhyxRZobYlYMD5CYxzvmwUR0lbGxNHcGtWfnoDZYd0EyKLGAgClABHhi8DmCxjj3o1YYB3Em84UxqmACmEQYghJmipVGRqCKE3BgWPa7RBqreMGGfAQnPDxGomymGqnsuAuh4FI7oG0csAuRYGBgTUrQca2ts5BAQIrC8aBwPs5xzg6eEf1lzi8qf06foVvMrtm7fO3g11/+R9SziwoZ54DoPx0CBgQAGIEefRWyehwACKGv/gZeywcV3BFwg+hhzJIV3Bbx0IXGSJARxDmjhz6tzJs4NKkBV7SkJAtOi6nyDh8FRnlChGoVCjSp0aRqY5ljZjplSpNKdRfxQ8Jp3ZE1xTjpkqFuhGteQicFQ1xmWEEGfWXWKfymPK9kO2jxZvLstW1GBLwI54EiaqzxoRvSPVrYWYsq8byFWxqcOs5vFApoKlEEm8L9va0DVHo06F4HQUA6pxrQZoGIBpyy1gEwlVuepagK1xg/BIWpLn1wV6ASfrgpcuj5hkPpVOIbi32lV3V+8U9pVVNck5ByPiyeMjiy+Sh3C9L6VyN9qZJEruq7X45seNe0Jfnfkp+u1F4xEjKx6tF006NPFS3BCv2AZgTwTwF1ZX4QnFSzQSSvLeXOrtEwEAIfkECQoAAAAsAAAAAEIAQgAABP8QyEmrvVQIzLv/FSEU1nFYhWCAbEsRx1aZ5UG4OGgI9ny+plVuCBiQKoORr1I4DCyDJ7GzEyCYziVlcDhOELRpJ6WiGGJCSVhy7k3aXvGlGgfwbpM1ACabNMtyHGCAEk1xSRRNUmwmV4F7BXhbAot7ApIXCJdbMRYGA44uZGkSIptTMG5vJpUsVQOYAIZiihVtpzhVhAAGCKQ5vaQiQVOfGr+PZiYHyLlJu8mMaI/GodESg7EfKQXIBtrXvp61F2Sg10RgrBwEz7DoLcONH5oa3fBUXKzNc2TW+Fic8OtAQBzAfv8OKgwBbmEOBHiSRIHo0AWBFMuwPdNgpGFFAJr/li3D1KuAu48YRBIgMHAPRZSeDLSESbOmzZs4oVDaKTFnqZVAgUbhSamVzYJIIb70ybSp06eBkOb81rJklCg5k7IkheBq0UhTgSpdKeFqAYNOZa58+Q0qBpluAwWDSRWYyXcoe0Gc+abrRL7XviGAyNLDxSj3bArey+EuWJ+LG3ZF+8YjNW9Ac5m0LEYv4A8GTCaGp5fykNBGPhNZrHpcajOFi8VmM9i0K9G/EJwVI9VM7dYaR7Pp2Fn3L8GcLxREZtJaaMvLXwz2NFvOReG6Mel+sbvvUtKbmQgvECf0v4K2k+kWHnp8eeO+v0f79PhLdz91sts6C5yFfJD3FVIHHnoWkPVRe7+Qt196eSkongXw4fQcCnW41F9F0+ETAQAh+QQJCgAAACwAAAAAQgBCAAAE/xDISau9dAjMu/8VISCWcFiFYIBsS4lbJcSUSbg4aMxrfb68nFBSKFg0xhpNgjgMUM9hZye4URCC6MRUGRxI18NSesEOehIqGjCjUK1pU5KMMSBlVd9LXCmI13QWMGspcwADWgApiTtfgRIEBYCHAoYEA2AYWHCHThZ2nCyLgG9kIgehp4ksdlmAKZlCfoYAjSpCrWduCJMuBrxAf1K5vY9xwmTExp8mt4GtoctNzi0FmJMG0csAwBUGs5pZmNtDWAeeGJdZBdrk6SZisZoaA5LuU17n9jpm7feK53Th+FXs3zd//xJOyKbQGAIriOp1a9giErwYCCJGZEexQ8ZzIP8PGPplDRGtjj7OVUJI4CHKeQhfypxJs6bNDyU11rs5IaTPnBpP0oTncwzPo0iTKjXWMmbDjPK8IShikmfIlVeslSwwseZHn1G0sitY0yLINGSVEnC6lFVXigbi5iDJ8WW2tWkXTpWYd9tdvGkjFXlrdy1eDlOLsG34t9hUwgwTyvV2d6Big4efDe6LqylnDt+KfO6cGddmNwRGf5qcxrNp0SHqDmnqzbBqblxJwR7WklTvuYQf7yJL8IXL2rfT5c7KCUEs2gt/G5waauoa57vk/Ur9L1LXb12x6/0OnVxoQC3lcQ1xXC93d2stOK8ur3x0u9YriB+ffBl4+Sc5158LMdvJF1Vpbe1HTgQAIfkECQoAAAAsAAAAAEIAQgAABP8QyEmrvXQMzLv/lTEUliBYxWCAbEsRwlaZpUC4OCgKK0W/pl5uWCBVCgLE7ERBxFDGYUc0UDYFUclvMkhWnExpB6ERAgwx8/Zsuk3Qh6z4srNybb4wAKYHIHlzHjAqFEh2ABqFWBRoXoESBAVmEkhZBANuGJeHXTKMmDkphC8amUN8pmxPOAaik4ZzSJ4ScIA5VKO0BJOsCGaNtkOtZY9TAgfBUri8xarJYsOpzQAIyMxjVbwG0tN72gVxGGSl3VJOB+GaogXc5ZoD6I7YGpLuU/DI9Trj7fbUyLlaGPDlD0OrfgUTnkGosAUCNymKEGzYIhI+JghE0dNH8QKZY+j/8jEikJFeRwwgD4xAOJChwowuT8qcSbOmzQ5FRugscnNCypD5IkYc0VML0JB9iipdyrQptIc9yRyysC1jETkzU2IxZfVqgYk2yRxNdxUB2KWRUtK65nSX02Lb2NoTETOE1brNwFljse2q25MiQnLUZPWsTBghp76QiLegXpXi2GlrnANqCHCz9g3uVu0AZYMZDU8zEFKuZtHdSKP7/Cb0r7/KDPwCaRr010kkWb8hkEq15xyRDA/czIr3JNWZdcCeYNbUQLlxX/CmCgquWTO5XxzKvnt5ueGprjc5tC0Vb+/TSJ4deNbsyPXG54rXHn4qyeMPa5+Sxp351JZU6SbMGXz+2YWeTOxZ4F4F9/UE4BeKRffWHgJ6EAEAIfkECQoAAAAsAAAAAEIAQgAABP8QyEmrvXQMzLv/lTEglmYhgwGuLEWYlbBVg0C0OCim9DwZMlVuCECQKoVRzCdBCAqWApTY2d0oqOkENkkeJ04m9fIqCCW7M0BGEQnUbu34YvD2rhIugMDGBucdLzxgSltMWW0CAl9zBAhqEnYTBAV4ZAOWBU8WdZYrWZBWY3w2IYpyK3VSkCiMOU6uboM4dQNmbQSQtI+Jf0Sqt4Acsp45tcHCpr5zqsXJfLOfBbwhzsl7unWbFwhSlddUTqcclN664IE1iq5k3tTow5qn53Td3/AcCAdP9FXv+JwQWANIEFfBZAIjSRHY7yAGSuoESHDkbWFDhy8U7dsnxwBFbw7/O2iUgYxOrpDk7qFcybKly5cIK7qDSUHjgY37uumcNo3mBAE3gQaV6LOo0aNI4XkcGFJnFUc62bEUesCWJYpR/7nMeDPoFCNGTiatBZSogYtHCTBN2sIjWnAi1po08vaavqpy0UBlyFJE15L1wNaF9yKo1ImCjTq5KWYS3xCDh2gFUOcAqg8G6AK8G3lY2M4sgOzL+/QxQANBSQf+dxZ0m5KiD7jObBqx6gsDqlbgMzqHI7E/avu+6Yp3Y8zAHVty20ETo7IWXtz2l1zt1Uz72ty8fM2jVrVq1GK5ieSmaxC/4TgKv/zmcqDHAXmHZH23J6CoOONLPpG/eAoFZIdEHHz4LEWfJwSY55N30RVD3IL87VFMDdOh9B88EQAAIfkECQoAAAAsAAAAAEIAQgAABP8QyEmrvbQUzLv/lVEg1jBYyGCAbEsRw1aZ5UC4OCiq80kZplVuCECQKprjhEZJyZpPIkZUuL1iPeRAKSEIfFIOQiOUAAtlANMc/Jm4YQsVXuAtwQAYvtiOcwhkTVsZUU5uAlZ+BghpEkkvaB2AiQB1UWZVOWORP3WNOAZflABAApc6m41jcDiGh3agqT8Eny4GtK+1LHO6fmxfvbsanL4hJrBhi5nFFV7IIJOfBsF+uCEIphiAI6PMLikC2VObjN62A+E2H9sj1OYi6cQetxrd5hXYpu5y1vfj9v4CXpgmkBkBK6sQ9CvYYke6LqtGGNknEEa4i+LMHBwxgqEHdOn/ynG4RTHgJI8oU6pcyXKlkZcwW5Y4gPGiEY4JZc6gyVPAgT06gwodStQjSaFjAGokEDOoz3iUmMJUWNKfxZ7iXh6sarTOUzNcZS4sqmgsQxFKRzI1WxDBgZ8Ub0llK7DUW3kD54YtBuOtAFYT9BLFdlfbVjl7W4jslHEX08Qf3AqAPItqwFA00+o4SLcYZkRSblmeMI2yiDSf98ode1hKgZ8hnmq+wLmRXMoE3o7CDPTD0WYHmxwAPAEblwE05ajzdZsCcjzJJ7zGY+AtceaPK+im8Fb4ASQ0KXdoHvhtmu6kt5P22VvR6CXRJ6Cf4POS2wPip3yqr/17hvjSnVKXGnry+VcefkjNV6AF1gmV2ykKOgIaWRT4FFAEACH5BAkKAAAALAAAAABCAEIAAAT/EMhJq720FMy7/5VREJZmIYUBriwlbpUZD2prf289FUM4pLeghIA4jWKwCWFQrCCaQo4BpRsWoBLZBDEgUZa9aIdwreYoPxfPzMOKLdNjBrhLAgxpCpf+xpy3cll2S1giXX0SU1UST4UIXhhkVXtwgSxECIt/Qng0IW03cZkVZJBBXG6dnqGNZgaLNgYEbD+wLKK2iIkDvLm3rbqVtYhxvm9gxhdEs3DJx7BTTJHAwUJgeRdT1NUrZLyHHpiPztWGvKMgsk/kwVzDsczcHVOm8vY47PfdXo0E8fo2iBQQwGuIuCf/AHLwRpAgtjvqGin0wItgmXkJJ1oopbGjx48g/0MCPNhPZIUBAlKqJLjskct6IlE2VBnGpM2bOHN6lJXPHgqYLmQtA+pRJsFHX1r6ywgSzEoBMJbO6jmRiMwwr3SGo6p1Xtadlla88sdVDIKUq/BJLRsFj0o+ftaaXKLSTVKyOc+mtONiaiWA6NRAjXXggF1detmSKnxAsQcDAg4IcHyHMeXHKhUTsKzGsQgzKok+5ozmQM0gA0/fyXxjQOFFmw2LiV0P8gG+ILjAKnz67OEtArDIrCTaBoLCplyfTpnBtIvIv4kV5oucQuEvkmNIvoyhwGvsja0fcFF9AuTB8gwUduNd9fXSfI9PtvdQQmTq45urBqBlovoD9bxn3hd3NsVmgYATRFZcVeiJV4IAC5rEnD0RAAAh+QQJCgAAACwAAAAAQgBCAAAE/xDISau9FCHMu/+VgRBWUVhEYYBsS4lbhZyy6t6gaFNFPBmmFW4IIJAqhFEN2bNoiB6YcJL0SUy1IxUL7VSnAGmGJgHuyiZt9wJTA2bg5k++Pa/ZGnBS/dxazW5QBgRgEnsvCIUhShMzVmWMLnuFYoJBISaPOV9IkUOOmJc4gyNgBqddg6YFA3Y3pIl3HWauo5OybCa1Q6SKuCm7s4mKqLgXhBY6moa3xkQpAwPLZVXIzi1A0QWByXvW1xwi2rGbSb7gVNHkLqfn6GHf7/Lh7vM31kZGxfbYM9ED1EaM0MfPi4l/rf6cGsit4JV/PeqpcojhEMWLGDNq3Agln0cjHP8nIBz50WPIhwIGpFRJ5qTLlzBjrkEgLaSGhoYKCDjA80DIaCl7qBnQs+cAnAWhpVwZo6eAbTJ1qARYBCnMeDI7DqgHDohVNkQPtOSHICjXH2EPbL0IRIDbdRjK8hTw9V3blNMApM1LkYDKpxiI1hIxDy6kVq948u1CIOVZEI0PCHjM6y/lcHMvV3bccSfdF8FYiDBlmVfmCoK76Bzrl/MNop8pEOBZl0Pj2GgB31tbYSdVCWX5lh2aEgVUWQh4gkk9wS2P4j/eyjOwc+xONTszOH8++V0ByXrAU+D5Yidp3dcMKK7w/beE7BRYynCruQWX+GIrSGYPncfYedQd4AYZeS+Ix9FsAliwX2+4adTYfwQ+VxtG/V0TAQAh+QQJCgAAACwAAAAAQgBCAAAE/xDISau9FCHMu/+VgRCWZhGIAa4sJW6VGRdqa39vPSFFWKS3oIRAqqCKO9gEpdwhhRgDSjccxZoAzRNAKPSgHRGBmqP8XDwybwsOHa9UmcRwpnSBbU55aU3aC090gHlzYyd9c3hRillyEyJUK0SGLlNggpGCWCBSI5GWUF1bmpErUkRkBqUtUmpeq6ZHsIQAgjRtp5S0Ll6MUJ2zuD/BF6ilqrvFxzybhZ7JQl29epO60DheXmwWudbX3Dy9xI+T48kEA8M3qua7rd/wks3x0TUH9wKD9DYiXukSBe4JPCBg3j4+BdINSNekiwCBAg52SJgOUDAEAwxKBCWxo8ePIP9DwhtIUmQFigtTFnhIkqBJMyljfnlJs6bNm/Qwajz4hoNDiDRlMgpIMiPNLjEXwoCoD2e/lEO24VzSbuqHLlUJiVk34N5MiRjztaMjcEDWPHRS+irBUoBUnisXvu1KcOfGhQUxdL0Vwi6YtSL+tSDw0G8QwmYJESZ4loWBAQISg1ksoDEryJIPP6zMy/IjRo8jW6YcaS+YlV9rYW7clbMdgm9BEHYbAnJq2QPYPBxgJy8HjE/icmvaBgFjCrYpCIg4Qfij5bFxPUz98Mny3sx3iIYX0PWQ4xMeulhOJvk1A9VPRq7gEnk+I+S/ebFgWnl2CQjWz/CI/kCk9kvE9xIUAQCGd4AF0NGE3m3XnZSZVfpdEwEAIfkECQoAAAAsAAAAAEIAQgAABP8QyEmrvZQQzLv/laFZCGIRiAGuLCVuFXqmbQ2KNFWGpWr/ANGJ4JvIMghYRgnEvIoSQ7KyQzKD1Sbn6dJAj9Geq3TVhryxnCSLNSHV5gt3Iv0yUUwpXIsYlDV5RB0iX2xRgjUDBwJXc0B6UFgFZR8GB5eRL1p4PAV7K5aXeQaRNaRQep8soQelcWOeri2ssnGptbMCB26vIbGJBwOlYL0hpSKTGIqXBcVNKAXJGAiXi5TOWwjRqhUF1QK42EEE24gfBMu84hfkk+EX2u/OhOv1K8T2Zojf0vmz0NEkFNBVLZg6f3K0RVt4Z+A3hB0WejLHbsBBiF3kYdzIsaPHjyz/CBZcBJKCxJMiCwooOSHagAIvXzZjSbOmzZvitF3kyIkDuWUkS8JkCGVASgF+WEKL+dINwZcaMeoZegjnlqhWO5DDamuKqXQ8B1jUaMDhgQJczUgRO9YDgqfXEJYV28+Ct0U7O/60iMHbJyn5KIbhm0tA3jjohL0yoAtcPQN008YQQFnyKraWgzRGxQ0UnLmKbRCg7JiC0ZlA+qCOgtmG0dJGKMcFgQ52FKo10JWiPCADYQzomMDs7SszlcomBawWm3w15KSPKa8GIJsCZRdIj4cWN9D2aNvX6RhFJfawFsaMtFcI39Lw5O3OAlYwepD9GuUkzGNDf8W+ZvgefWeBEn8AGDUbQuhcRGAfxtnD3DoRAAAh+QQJCgAAACwAAAAAQgBCAAAE/xDISau9lBDMu/8VcRSWZhmEAa4shRxHuVVI2t6gAc+TSaE2nBAwGFgEoxBPApQNPbokpXAQKEMI1a/29FAPWokInFkCwwDgsnuCkSgwREY+QdF7NTTb8joskUY9SxpmBFl7EggDawCAGQd3FyhohoyTOANVen2MLXZ6BghcNwZIZBSZgUOGoJV6KwSmaAYFr54Gs6KHQ6VVnYhMrmxRAraIoaLGpEiRwEx5N5m1J83OTK92v1+Q1ry6vwAIpgLg3dS6yhPbA+nmdqJBHwaZ3OYchtA3BNP2GJf9AD0YCggMlwRTAwqUIygJXwE6BUzBEDCgGsMtoh4+NFOAXpWLHP8y1oh3YZ9FkGlIolzJsqXLlzgkwpgIcwKCAjhzPhSApCcMVTBvCtV4sqbRo0iTshFak1WHfQN6WgmaM5+EiFWqUFxIMJROnDN4UuSX1E5OMVyPGlSKaF+7bqHenogqoKi9fQ/lponIk+zFUAkVthPHc9FLwGA58K17FO9DDBH9PguoMuXjFgSi2u2SWTKvwnpx0MIZ2h/ogLQSlq5QauuW1axJpvac4/QUAW+GKGo2G3ZEwxl4ws5QZE3qzSU9R80NIHO5fUsUMX82/II4drcjFXGR8EdxgPMYoyKHCmhmoM1V9/s9iyIait6x1+mIXEjrNeKmw59SMUSR6l5UE1EjM9txN1049RUUlR771fFfUw1OEJUF38E0TzURJkLbUR31EwEAOwAAAAAAAAAAAA==';
            var content;var div;

            function HightlightSelectedText() {
            if (window.getSelection) {
                var selectedText = selection2;
                window.external.notify('Rowan here:');
                rangy.deserializeSelection(selection1);
                
                 var selection = window.getSelection();

             if (selection.rangeCount > 0) {
	           
                  var selectedRange = selection.getRangeAt(0);
	             if (selectedRange != null && selectedRange != """") {
                 var safeRanges = getSafeRanges(selectedRange);
                    for (var i = 0; i < safeRanges.length; i++) {
                        highlightRange(safeRanges[i]);
                    }

	                  }
                    var selObj = rangy.getSelection();
                    var se = rangy.serializeSelection(selObj, true);
                    //window.external.notify(selection1+',,,'+se + '#' + selectedRange.toString());
                    window.external.notify(selection1+',,,'+se + '#' + selectedRange.toString());
                    }
               }
               else if (document.selection) {
                window.external.notify('Rowan here:');
                var range = document.selection.createRange();      
                var selText = range.htmlText; 
                var selTextatZero = range.htmlText.split(""</P>"")[0].replace(""<P"",'<span ').replace(/<\/?([a-z][a-z0-9]*)\b[^>]*>?/gi, '');
                var bookmark = range.getBookmark();     
                if(window.external != null)     
                window.external.notify(""Rowan ""+selTextatZero);     
                window.external.notify(bookmark + '#' + range.text);

            for(var i=0; i<selText.split(""</P>"").length;i++)
              if(i==0)
                range.pasteHTML('<span style=""background-color:yellow;"">' + selTextatZero + '</span>');   
              else
                range.pasteHTML('<span style=""background-color:yellow;"">' + selText.split(""</P>"")[i] + '</span>'); 
              }
            }
            function HightlightSelectedTextEN() {
               if (window.getSelection) {
                var selectedText = selection2;
                //window.external.notify('Rowan here:'+selection1);
                rangy.deserializeSelection(selection1);
                
                 var selection = window.getSelection();

             if (selection.rangeCount > 0) {
	           
                  var selectedRange = selection.getRangeAt(0);
	             if (selectedRange != null && selectedRange != """") {
                   var safeRanges = getSafeRanges(selectedRange);
                    for (var i = 0; i < safeRanges.length; i++) {
                        highlightRange(safeRanges[i]);
                    }

	                  }
                    var selObj = rangy.getSelection();
                    var se = rangy.serializeSelection(selObj, true);

                    window.external.notify(selection1+',,,'+se + '###' + selectedRange.toString());
                    }
               }
               else if (document.selection) {
                var range = document.selection.createRange();      
                var selText = range.htmlText; 
                var selTextatZero = range.htmlText.split(""</P>"")[0].replace(""<P"",'<span ').replace(/<\/?([a-z][a-z0-9]*)\b[^>]*>?/gi, '');
                var bookmark = range.getBookmark();     
                if(window.external != null)          
                window.external.notify(bookmark + '###' + range.text);
                //range.pasteHTML('<span style=""background-color:yellow;"">' + selText + '</span>');
                for(var i=0; i<selText.split(""</P>"").length;i++)
                  if(i==0)
                    range.pasteHTML('<span style=""background-color:yellow;"">' + selTextatZero + '</span>');   
                  else
                      range.pasteHTML('<span style=""background-color:yellow;"">' + selText.split(""</P>"")[i] + '</span>'); 
                  
               }
            }
            function GetSelectedText() {
                if (window.getSelection) {
                if(window.external != null){
                        window.external.notify(selection1 +'#' + selection2);   
                }}
                 else if (document.selection) {
                var range = document.selection.createRange();
                if(window.external != null)
                window.external.notify(range.getBookmark() +'#' + range.text);           
                }
             }
            
            function GetSelectedTextEN() {
                if (window.getSelection) {
                if(window.external != null){
                        window.external.notify(selection1 +'###' + selection2);  
                }}
          
                 else if (document.selection) {
                    var range = document.selection.createRange();
                    if(window.external != null)
                    window.external.notify(range.getBookmark() +'###' + range.text);           
                }
            }
            function ApplyAllNotes(notesData){
                var arrHighlights = notesData.split('###');
                if(arrHighlights.length>0){
                    for(var i=0; i<arrHighlights.length; i++){
                        GetAllSelectedTextAndNotes(arrHighlights[i]);
                    }
                }
            }
            function GetAllSelectedTextAndNotes(bookmark) {  
                var selBookmarkFromNoteImage = """";
                var bookmarkString = bookmark.split(';;;');   
                selBookmarkFromNoteImage =  bookmarkString[0]+'#command=3';
                var noteImg = '<img id=""'+selBookmarkFromNoteImage+'"" onclick=OpenNotePopup(""'+selBookmarkFromNoteImage+'"") src=""'+imgData+'"" />';                    

                if (window.getSelection) {
                var rangedata= rangy.deserializeSelection(bookmarkString[0]);
	            var range = window.getSelection().getRangeAt(0);
	            if (range != null && range != """") {
	                var div = document.createElement('img');
                    div.id= bookmarkString[0];
	                div.src = imgData;
			        div.onclick = function(){OpenNotePopup(selBookmarkFromNoteImage);};
	                range.insertNode(div);
	                }
                 
                }
             else if (document.selection && document.body.createTextRange) { 
                if (document.body.createTextRange) {    
                    rangeObj = document.body.createTextRange ();
                    rangeObj.moveToBookmark (bookmarkString[0]);
                    rangeObj.select();
                    var selText = rangeObj.htmlText;
                    rangeObj.pasteHTML(noteImg+selText);                            
                }
              }
            }

            function GetSelectedTextAndNotesEN(bookmark) {  
                
                var selBookmarkFromNoteImage = """";
                var bookmarkString = bookmark.split(';;;');   
                selBookmarkFromNoteImage =  bookmarkString[0]+'#command=3';
                var noteImg = '<img id=""'+selBookmarkFromNoteImage+'"" onclick=OpenNotePopup(""'+selBookmarkFromNoteImage+'"") src=""'+imgData+'"" />';                    

                if (window.getSelection) {
                //window.external.notify('Rowan '+ bookmarkString[0]);
                var rangedata= rangy.deserializeSelection(bookmarkString[0]);
                
	            var range = window.getSelection().getRangeAt(0);
	            if (range != null && range != """") {
	                var div = document.createElement('img');
                    div.id= bookmarkString[0];
	                div.src = imgData;
			        div.onclick = function(){OpenNotePopup(selBookmarkFromNoteImage);};
	                range.insertNode(div);
                    window.external.notify('Rowan notify '+bookmark);
	                }
                    var range = document.createRange();
                    var selection = window.getSelection();
                    selection.removeAllRanges();
                    range.selectNode(document.getElementById(bookmarkString[0]));
                    window.getSelection().addRange(range);
                    document.getElementById(bookmarkString[0]).scrollIntoView(true);
                }
             else if (document.selection && document.body.createTextRange) { 
                if (document.body.createTextRange) {    
                    rangeObj = document.body.createTextRange ();
                    rangeObj.moveToBookmark (bookmarkString[0]);
                    rangeObj.select();
                    var selText = rangeObj.htmlText;
                    rangeObj.pasteHTML(noteImg+selText);                            
                }
              }
            }

            function GetSelectedTextAndNotes(bookmark) {  
                var selBookmarkFromNoteImage = """";
                var bookmarkString = bookmark.split(';;;');   
                selBookmarkFromNoteImage =  bookmarkString[0]+'#command=3';
                var noteImg = '<img id=""'+selBookmarkFromNoteImage+'"" onclick=OpenNotePopup(""'+selBookmarkFromNoteImage+'"") src=""'+imgData+'"" />';                    

                if (window.getSelection) {
                var rangedata= rangy.deserializeSelection(bookmarkString[0]);
	            var range = window.getSelection().getRangeAt(0);
	            if (range != null && range != """") {
	                var div = document.createElement('img');
                    div.id= bookmarkString[0];
	                div.src = imgData;
			        div.onclick = function(){OpenNotePopup(selBookmarkFromNoteImage);};
	                range.insertNode(div);
	                }
                    var range = document.createRange();
                    var selection = window.getSelection();
                    selection.removeAllRanges();
                    range.selectNode(document.getElementById(bookmarkString[0]));
                    window.getSelection().addRange(range);
                    document.getElementById(bookmarkString[0]).scrollIntoView(true);
                }
             else if (document.selection && document.body.createTextRange) { 
                if (document.body.createTextRange) {    
                    rangeObj = document.body.createTextRange ();
                    rangeObj.moveToBookmark (bookmarkString[0]);
                    rangeObj.select();
                    var selText = rangeObj.htmlText;
                    rangeObj.pasteHTML(noteImg+selText);                            
                }
              }
            }

            function OpenNotePopup(BookmarkFromNoteImage){        
            if(window.external != null)
               window.external.notify(BookmarkFromNoteImage);
            }

            function GetBookmark() {
            if (window.getSelection) {
                if(window.external != null)
                        window.external.notify(selection1);   
                }
                 else if (document.selection) {
                if(window.external != null)
                    window.external.notify(document.selection.createRange().getBookmark());           
                }
            }
             
            function MoveToHighlight(sText){
            //window.external.notify('Rowan highlight'+sText);
            if (window.getSelection) {
                 var range = document.createRange();
            var selection = window.getSelection();
            selection.removeAllRanges();
            if(sText.indexOf(',,,')!= -1)
                range.selectNode(document.getElementById(sText.split(',,,')[0]));
            else
                range.selectNode(document.getElementById(sText));

            window.getSelection().addRange(range);
            if(sText.indexOf(',,,')!= -1)
            document.getElementById(sText.split(',,,')[0]).scrollIntoView(true);
            }
            else if (document.selection && document.body.createTextRange) { 
                if (document.body.createTextRange) {    
                    rangeObj = document.body.createTextRange ();
                    rangeObj.moveToBookmark(sText);
                    rangeObj.select();                    
                }
              }
            }
  function MoveToBookmarkNew(sText){

            if (window.getSelection) {
                //window.external.notify('Rowan '+sText);
                if(sText.indexOf(',,,')!= -1){
                    window.external.notify('Rowan '+sText.split(',,,')[1]);
                    rangy.deserializeSelection(sText.split(',,,')[1]);   
                }
                else{
                    
                    rangy.deserializeSelection(sText);
                }
            }
            else if (document.selection && document.body.createTextRange) { 
                if (document.body.createTextRange) {    
                    rangeObj = document.body.createTextRange();
                    rangeObj.moveToBookmark(sText);
                    rangeObj.select();                    
                }
              }
            }

            function MoveToBookmark(sText, isHighlighter){
           
            if (window.getSelection) {
            if(isHighlighter=='false'){
            var range = document.createRange();
            var selection = window.getSelection();
            selection.removeAllRanges();

             if(sText.indexOf(',,,')!= -1){
                range.selectNode(document.getElementById(sText.split(',,,')[0]));   
            }
            else{
                //window.external.notify('Rowan bookmark '+sText);
                range.selectNode(document.getElementById(sText));
            }
            window.getSelection().addRange(range);
            document.getElementById(sText.split(',,,')[0]).scrollIntoView(true);
             
            }
            if(isHighlighter=='true'){
            rangy.deserializeSelection(sText.split(',,,')[0]);
            var selection = window.getSelection();

             if (selection.rangeCount > 0) {
                var selectedRange = selection.getRangeAt(0);
	             if (selectedRange != null && selectedRange != """") {
                    var safeRanges = getSafeRanges(selectedRange);
                        for (var i = 0; i < safeRanges.length; i++) {
                            highlightRange(safeRanges[i]);
                        }

	                  }
                }
                
              }
            }
            else if (document.selection && document.body.createTextRange) {    
                    rangeObj = document.body.createTextRange();
                    rangeObj.moveToBookmark(sText);
                    var selTextatZero = rangeObj.htmlText.split(""</P>"")[0].replace(""<P"",'<span ').replace(/<\/?([a-z][a-z0-9]*)\b[^>]*>?/gi, '');
                  if(isHighlighter=='true'){
                        var strHtml ='';
                    for(var i=0; i<rangeObj.htmlText.split(""</P>"").length;i++){

                    if(rangeObj.htmlText.split(""</P>"")[i]!= '')
                      {
                        if(i==0)
                            strHtml = '<span style=""background-color:yellow;"">' + selTextatZero + '</span>';   
                        else
                            strHtml+= '<span style=""background-color:yellow;"">' + rangeObj.htmlText.split(""</P>"")[i] + '</span>'; 
              
                     }
                    }
                        rangeObj.pasteHTML(strHtml);
                  }
                  else{
                        rangeObj.select();
                  }
                }
            }
            function ApplyHighlights(highlights){
                var arrHighlights = highlights.split(';;;');
                if(arrHighlights.length>0){
                    for(var i=0; i<arrHighlights.length; i++){
                        MoveToBookmark(arrHighlights[i],'true');
                    }
                }
            }
            function ShowSection(Id) 
            {                
                document.getElementById(Id).scrollIntoView();                                
            }

            function PopupImage(src)
            {
                if(window.external != null)
                window.external.notify(src);
            }
            
            function PopupImageStream(img)
            {
                if(window.external != null)
                window.external.notify(img.src);
            }

            function GetWindHeight(){
                var height = document.body.scrollTop.toString();
                if(window.external != null)
                window.external.notify(height);
            }


            function DeleteSelectedTextAndNotes(bookmark) {  
                var selBookmarkFromNoteImage = """";
                var bookmarkString = """";
                if(bookmark.indexOf("";"") != -1)
                   bookmarkString = bookmark.split(';');
                else
                    bookmarkString = [bookmark];
                selBookmarkFromNoteImage =  bookmarkString[0]+'#command=3';
                // A standard-selection browser gives the note image the bare bookmark as its id.
                var element = document.getElementById(window.getSelection ? bookmarkString[0] : selBookmarkFromNoteImage);
                if(element != null)
                element.parentNode.removeChild(element);
            }

            function scrollFunc(e) {
                if ( typeof scrollFunc.x == 'undefined' ) {
                    scrollFunc.x=window.pageXOffset;
                    scrollFunc.y=window.pageYOffset;
                }
                var diffX=scrollFunc.x-window.pageXOffset;
                var diffY=scrollFunc.y-window.pageYOffset;

                if( diffX<0 ) {
                    if(window.external != null)
                    window.external.notify(""Percent:""+document.body.scrollHeight+"";""+document.body.scrollTop);
                } else if( diffX>0 ) {
                    // Scroll left
                } else if( diffY<0 ) {
                        if(window.external != null)
                     SwipeVertical(1);
                } else if( diffY>0 ) {
                    // Scroll up
                } else {
                        SwipeVertical(0);
                }
                scrollFunc.x=window.pageXOffset;
                scrollFunc.y=window.pageYOffset;
            }
            window.onscroll=scrollFunc;

            function SwipeVertical(isSwipeToBottom){
                var currentPosition = document.body.scrollTop;
                var totalHeight = document.body.scrollHeight;

                if(isSwipeToBottom==1){
                    if(currentPosition+398 >= totalHeight){ 
                        if(window.external != null)                      
                        window.external.notify('NextChapter');
                    } 
                    else{
                         if(window.external != null)
                        window.external.notify(""Percent:""+totalHeight+"";""+currentPosition);
                    }
                }
                else{
                    if(currentPosition<=0){
                        if(window.external != null)
                        window.external.notify('PreviousChapter');
                        }
                    else{
                        if(window.external != null)
                        window.external.notify(""Percent:""+totalHeight+"";""+currentPosition);
                    }
                }                
            }
  
            function FindTextByPosition(texting, position) {
if (window.getSelection) 
{
    doSearch(texting,position);
}
if (document.selection) {
                var rng = document.body.createTextRange();

                for (i = 0; rng.findText(texting) != false; i++) {

                    if (i == position) {

                        var item = document.getElementById(""spnSearched"" + i + """");
                        if (item != null) {
                            item.scrollIntoView();
                            //window.external.notify(item.style.backgroundColor);
                            item.style.backgroundColor = 'Red';
                            //window.external.notify(item.style.backgroundColor);
                        }
                        else {
                            rng.pasteHTML('<span class=""highlighted"" id=""spnSearched' + i + '"" style=""background-color:Red;"">' + rng.htmlText + '</span>');
                            var item = document.getElementById(""spnSearched"" + i + """");
                            if (item != null)
                                item.scrollIntoView();

                        }
                    }
                    else {
                        var item = document.getElementById(""spnSearched"" + i + """");
                        if (item != null) {
                            item.style.backgroundColor = 'orange';
                        }
                        else {
                            rng.pasteHTML('<span class=""highlighted"" id=""spnSearched' + i + '"" style=""background-color:orange;"">' + rng.htmlText + '</span>');

                        }
                    }
                    rng.collapse(false);
                }
                }
else
{
//windows.external.notify(""Rowan here"");
//var anchorId, hiliteTextNode, hiliteSpan;

    // Create the highlight element
  //  hiliteSpan = document.createElement(""span"");
   // hiliteSpan.id = ""thisid"";
    //hiliteSpan.style.backgroundColor = ""#FF8C00"";

    //hiliteTextNode = document.createTextNode(texting);
    //hiliteSpan.appendChild(hiliteTextNode);

    // Replace the range content
    //hiliteRanges[i].deleteContents();
    //hiliteRanges[i].insertNode(hiliteSpan);
}

function restoreSelection (storedSelection) {
  if (storedSelection) {
    if (window.getSelection) {
      var selection = window.getSelection();
      selection.removeAllRanges();
      selection.addRange(storedSelection);
    }
    else if (document.selection && document.body.createTextRange) {
      var range = document.body.createTextRange();
      range.moveToBookmark(storedSelection);
      range.select();
    }
  }
}
            }


var Count = 0;
function doSearch(text, position) {
    var spanSearch = document.getElementById('spnSearched' + position);

    if (window.find && window.getSelection) {
        var sel = window.getSelection();
        sel.collapse(document.body, 0);
        if (spanSearch == null) {
            while (window.find(text)) {
                var selection = window.getSelection();
                var range = selection.getRangeAt(0);
                div = document.createElement('span');
                content = range.extractContents();
                div.style.backgroundColor = 'yellow';
                div.id = 'spnSearched' + Count++;
                div.appendChild(content);
                range.insertNode(div);
                selection.removeAllRanges();
                selection.addRange(range);
                selection.collapseToEnd();
            }
            var item = document.getElementById('spnSearched' + position);
            if (item != null) {
                item.style.backgroundColor = 'red';
                item.scrollIntoView();
            }
        }
        else {
            for (var j = 0; j < Count; j++) {
                var item = document.getElementById('spnSearched' + j);
                if (item != null) {
                    if (j == parseInt(position)) {

                        item.style.backgroundColor = 'red';
                        item.scrollIntoView();
                    }
                    else
                    { item.style.backgroundColor = 'yellow'; }
                }
            }
        }

    }
}
            </script>";
    }
}
