/*
 * Tests drive an SVGPanel hosted in a form that is actually shown. Each test writes a document
 * built from the Doc template into its own temp folder and loads it into a docked panel. It then
 * checks the result by drawing the panel into a bitmap and sampling pixels within a tolerance, by
 * hit testing, or by reading attributes back from the DOM. Protected mouse handlers are reached
 * through ControlTests.Call, and the panel's private print document and PrintDocument.OnPrintPage
 * through reflection. Scripts come inline, through an onclick attribute, or from a small
 * HttpListener server on a background thread.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Events;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.SvgComponents;
using Xunit;

namespace VectorGraphics.Tests
{
    public class PanelAndScriptingTests
    {
        /// <summary>
        /// The "{0}" slot is replaced by extra markup for each test, or by nothing. The geometry
        /// the assertions rely on: r1 covers 10..50 and r2 covers 60..100 on both axes, c1 is
        /// centred at (150,30) with radius 20, and ctl is the element turned into an embedded
        /// control. far sits at (350,250), beyond a 300x200 panel, so only a jump brings it into
        /// view.
        /// </summary>
        private const string Doc =
            "<svg xmlns='http://www.w3.org/2000/svg' xmlns:xlink='http://www.w3.org/1999/xlink' width='400' height='300'>" +
            "<style type='text/css'>.hot { fill: #00ff00 }</style>" +
            "<rect id='r1' class='hot' x='10' y='10' width='40' height='40' fill='red'/>" +
            "<rect id='r2' x='60' y='10' width='40' height='40'/>" +
            "<g id='grp'><circle id='c1' cx='150' cy='30' r='20' fill='blue'/></g>" +
            "<rect id='ctl' inherits='button' x='10' y='100' width='80' height='30' fill='gray'/>" +
            "<rect id='far' x='350' y='250' width='20' height='20' fill='black'/>" +
            "{0}</svg>";

        /// <summary>
        /// A fresh GUID-named directory on every call lets a test put sibling files, such as the
        /// user style sheet, next to the SVG without clashing with other tests.
        /// </summary>
        private static string Write(string name, string content)
        {
            string dir = Path.Combine(Path.GetTempPath(), "vgpanel-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// Showing the form and pumping messages once gives the panel its handle and its docked
        /// size before Load is called; width and height are the client area.
        /// </summary>
        private static SVGPanel NewPanel(Form form, int width, int height)
        {
            form.ClientSize = new Size(width, height);
            SVGPanel panel = new SVGPanel();
            panel.Dock = DockStyle.Fill;
            form.Controls.Add(panel);
            form.Show();
            Application.DoEvents();
            return panel;
        }

        /// <summary>
        /// The bitmap matches the panel's current size, and the panel paints itself into it through
        /// Draw rather than being captured from the screen.
        /// </summary>
        private static Bitmap Shot(SVGPanel panel)
        {
            Bitmap bmp = new Bitmap(panel.Width, panel.Height);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                panel.Draw(g);
            }
            return bmp;
        }

        /// <summary>
        /// Each channel must lie strictly within 30 of the target, so (0,128,0) accepts green from
        /// 99 to 157; alpha is not checked.
        /// </summary>
        private static bool Near(Color c, int r, int g, int b)
        {
            return Math.Abs(c.R - r) < 30 && Math.Abs(c.G - g) < 30 && Math.Abs(c.B - b) < 30;
        }

        private static void Mouse(SVGPanel panel, string method, int x, int y)
        {
            // Always a single left-button press at (x, y) with no wheel delta; method names the
            // protected handler, such as "OnMouseDown".
            ControlTests.Call(panel, method, typeof(MouseEventArgs), new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
        }

        [Fact]
        public void PanelLoadsWithStyleSheetsAndRendersZoomsAndHitTests()
        {
            string svg = Write("doc.svg", Doc.Replace("{0}", ""));
            // The assertion below expects Load to list this sheet in UserStyles, yet the pixel
            // check shows it is not applied until SetUserStyle is called.
            string css = Path.Combine(Path.GetDirectoryName(svg), "doc.user.css");
            File.WriteAllText(css, "#r2, #r1 { fill: blue }");
            using (Form form = new Form())
            {
                SVGPanel panel = NewPanel(form, 300, 200);
                panel.Load(svg);
                Bitmap shot = Shot(panel);
                // r1 carries fill='red', but the author sheet's .hot rule paints it green.
                Assert.True(Near(shot.GetPixel(30, 30), 0, 255, 0), "author sheet beats the fill attribute: " + shot.GetPixel(30, 30));
                // r2 has no fill attribute, so it draws in the default black.
                Assert.True(Near(shot.GetPixel(80, 30), 0, 0, 0), "no user sheet yet: " + shot.GetPixel(80, 30));
                Assert.Equal(new[] { css }, panel.UserStyles.ToArray());

                panel.SetUserStyle(css);
                Assert.True(Near(Shot(panel).GetPixel(80, 30), 0, 0, 255), "user sheet: " + Shot(panel).GetPixel(80, 30));
                // The user sheet also names r1, but r1 stays green.
                Assert.True(Near(Shot(panel).GetPixel(30, 30), 0, 255, 0), "the author sheet beats the user sheet");

                // (150,30) is c1's centre.
                Assert.Equal("c1", panel.HitTest(150, 30).DomNode.Id);
                Assert.Null(panel.HitTest(133, 13));   // inside the circle's box, outside the circle
                // (105,52) lies just outside r2's corner at (100,50), so the background shows at
                // the normal scale.
                Assert.True(Near(Shot(panel).GetPixel(105, 52), 255, 255, 255));
                // After one zoom-in step the scale is expected to be 110, so r2's far corner moves
                // from (100,50) to (110,55).
                panel.Zoom(true);
                Assert.Equal(110f, panel.ScaleFactor);
                Assert.True(Near(Shot(panel).GetPixel(105, 52), 0, 0, 255), "r2 grows to 110 x 55");
                // Hit testing works in the zoomed coordinates as well.
                Assert.Equal("r2", panel.HitTest(105, 52).DomNode.Id);
            }
        }

        [Fact]
        public void PanelJumpsShowsGroupsHighlightsAndHostsControls()
        {
            string svg = Write("doc.svg", Doc.Replace("{0}", ""));
            using (Form form = new Form())
            {
                SVGPanel panel = NewPanel(form, 300, 200);
                // Each element that asks for a control gets a Button named after its id, which is
                // how GetControlByID finds it below.
                panel.SvgEmbeddedControl += (s, e) => e.EmbeddedControl = new Button { Name = e.DomElem.Id };
                panel.ScrollBarsVisible = SVGPanel.ScrollBarsEnum.Both;
                panel.Load(svg);
                Button button = (Button)panel.GetControlByID("ctl");
                Assert.Same(panel, button.Parent);
                Assert.Equal(new Point(10, 100), button.Location);   // the element's box, its stroke included
                Assert.Equal(new Size(81, 31), button.Size);

                // Hiding the group removes c1, so its centre shows the white background.
                panel.ShowSvgGroup("grp", false);
                Assert.True(Near(Shot(panel).GetPixel(150, 30), 255, 255, 255), "hidden group");
                panel.ShowSvgGroup("grp", true);
                Assert.True(Near(Shot(panel).GetPixel(150, 30), 0, 0, 255), "shown group");

                Assert.True(panel.HighlightPlaceholder("r2"));
                // (60,30) is on r2's left edge and (80,10) on its top edge, so the highlight is
                // checked on the outline.
                Assert.True(Near(Shot(panel).GetPixel(60, 30), 255, 0, 0) && Near(Shot(panel).GetPixel(80, 10), 255, 0, 0));
                Assert.True(panel.UnhighlightPlaceholder("r2"));
                // A second unhighlight of the same id reports false, as does highlighting an id
                // that does not exist.
                Assert.False(panel.UnhighlightPlaceholder("r2"));
                Assert.False(panel.HighlightPlaceholder("nothing"));
                panel.HighlightHelpGroup("grp", true, true);
                // (130,30) is the leftmost point of c1, on the help group's outline.
                Assert.True(Near(Shot(panel).GetPixel(130, 30), 0, 128, 0), "help group: " + Shot(panel).GetPixel(130, 30));

                // far lies beyond the 300x200 view, so anchoring it at the upper left must scroll
                // the content, giving a negative shift on both axes.
                panel.JumpToId("far", SVGPanel.AnchorEnum.LeftUpperBorder);
                Assert.True(panel.Shift.X < 0 && panel.Shift.Y < 0, "shift " + panel.Shift);
                // Panel coordinates equal document coordinates plus the shift, so far's box begins
                // at (350 + Shift.X, 250 + Shift.Y).
                Assert.Equal("far", panel.HitTest(350 + panel.Shift.X + 5, 250 + panel.Shift.Y + 5).DomNode.Id);
                // The hosted button must follow the same shift as the drawing, within one pixel.
                Assert.True(Math.Abs(button.Left - (10 + panel.Shift.X)) <= 1 && Math.Abs(button.Top - (100 + panel.Shift.Y)) <= 1, "control moves along: " + button.Location);
            }
        }

        /// <summary>Two embedded controls of the same name: the later element's control is the one kept.</summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ControlsOfTheSameNameKeepTheLast(bool binding)
        {
            // ctl2 is a second button element placed below ctl.
            string svg = Write("doc.svg", Doc.Replace("{0}", "<rect id='ctl2' inherits='button' x='10' y='150' width='80' height='30'/>"));
            using (Form form = new Form())
            {
                SVGPanel panel = NewPanel(form, 300, 200);
                // While same is false during Load, buttons get distinct names; after it is set,
                // every re-collected control is named "same", and Tag keeps the element id so the
                // assertion can tell them apart.
                bool same = false;
                panel.SvgEmbeddedControl += (s, e) => e.EmbeddedControl = new Button { Name = same ? "same" : e.DomElem.Id, Tag = e.DomElem.Id };
                // Both handlers name every control "same", so whichever of them the panel raises
                // under either BindingControls value, CollectCustomControls meets two controls
                // with one name.
                panel.SvgAllEmbeddedControls += (s, e) => e.ControlsListInfo.ForEach(i => i.EmbeddedControl = new Button { Name = "same", Tag = i.DomElem.Id });
                panel.Load(svg);
                same = true;
                panel.BindingControls = binding;
                panel.CollectCustomControls();
                Assert.Equal("ctl2", ((Button)panel.GetControlByID("same")).Tag);
            }
        }

        [Fact]
        public void MouseActionsReachTheElementsListeners()
        {
            string svg = Write("doc.svg", Doc.Replace("{0}", ""));
            using (Form form = new Form())
            {
                SVGPanel panel = NewPanel(form, 300, 200);
                panel.Load(svg);
                string seen = "";
                // Each event appends "type:targetId@currentTargetLocalName ", which records where
                // it was dispatched as well as where it was observed.
                EventListener listener = e => seen += e.Type + ":" + ((SvgElement)e.Target).Id + "@" + ((SvgElement)e.CurrentTarget).LocalName + " ";
                panel.GetElementByID("r2").AddEventListener("click", listener, false);
                panel.GetElementByID("grp").AddEventListener("mouseover", listener, false);
                // The root listener is registered for capture, so it sees mousedown on its way
                // down to r2.
                panel.Window.Document.RootElement.AddEventListener("mousedown", listener, true);
                // The move over c1 fires mouseover with c1 as target, observed on its parent g.
                Mouse(panel, "OnMouseMove", 150, 30);
                Mouse(panel, "OnMouseDown", 80, 30);
                // Press and release on the same element give the captured mousedown and then a
                // click that bubbles to r2's own listener.
                Mouse(panel, "OnMouseUp", 80, 30);
                Mouse(panel, "OnMouseDown", 80, 30);
                Mouse(panel, "OnMouseUp", 30, 30);   // released elsewhere: no click
                // Neither mouseup nor a mouseover on r2 has a listener, so neither appears.
                Assert.Equal("mouseover:c1@g mousedown:r2@svg click:r2@rect mousedown:r2@svg ", seen);
            }
        }

        [Fact]
        public void PrintDrawsTheDocumentOnAPreviewPage()
        {
            string svg = Write("doc.svg", Doc.Replace("{0}", ""));
            using (Form form = new Form())
            {
                SVGPanel panel = NewPanel(form, 300, 200);
                panel.Load(svg);
                // Mono prints (and previews) only with an installed printer: the page is printed
                // here onto a bitmap standing for the preview page.
                PrintDocument printDoc = (PrintDocument)typeof(SVGPanel).GetField("printDoc", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(panel);
                // An 850x1100 page with margin bounds starting at (100,100).
                using (Bitmap page = new Bitmap(850, 1100))
                using (Graphics g = Graphics.FromImage(page))
                {
                    g.Clear(Color.White);
                    PrintPageEventArgs e = new PrintPageEventArgs(g, new Rectangle(100, 100, 650, 900), new Rectangle(0, 0, 850, 1100), null);
                    // Raising PrintPage by hand lets the panel's own handler draw into the bitmap.
                    typeof(PrintDocument).GetMethod("OnPrintPage", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(printDoc, new object[] { e });
                    Assert.False(e.Cancel);
                    // r1's point (30,30) lands at (130,130), and c1's centre (150,30) at (250,130)
                    // below, so the document is drawn unscaled at the margin origin.
                    Assert.True(Near(page.GetPixel(130, 130), 0, 255, 0), "r1 on the page: " + page.GetPixel(130, 130));
                    Assert.True(Near(page.GetPixel(250, 130), 0, 0, 255), "c1 on the page");
                }
            }
        }

        [Fact]
        public void PanelLoadsDocumentAndScriptFromAWebServer()
        {
            string script = "document.getElementById('r2').setAttribute('fill', 'blue');";
            string doc = Doc.Replace("{0}", "<script type='text/ecmascript' xlink:href='lib.js'/>");
            HttpListener listener = new HttpListener();
            // The port is picked at random between 18000 and 19999.
            int port = 18000 + new Random().Next(2000);
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            Thread server = new Thread(() =>
            {
                // Exactly two requests are served: the document, then the script its xlink:href
                // points to, chosen by whether the path ends in ".js".
                for (int i = 0; i < 2; i++)
                {
                    HttpListenerContext ctx = listener.GetContext();
                    byte[] body = System.Text.Encoding.UTF8.GetBytes(ctx.Request.Url.AbsolutePath.EndsWith(".js") ? script : doc);
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                }
            });
            // As a background thread it cannot keep the test process alive if a request never
            // arrives.
            server.IsBackground = true;
            server.Start();
            try
            {
                using (Form form = new Form())
                {
                    SVGPanel panel = NewPanel(form, 300, 200);
                    // The relative 'lib.js' resolves against the document's URL, so the script is
                    // fetched from the same server and run during Load.
                    panel.Load("http://localhost:" + port + "/doc.svg");
                    Assert.Equal("blue", panel.GetElementByID("r2").GetAttribute("fill"));
                    Assert.True(Near(Shot(panel).GetPixel(80, 30), 0, 0, 255));
                }
            }
            finally
            {
                listener.Close();
            }
        }

        [Fact]
        public void ScriptsChangeTheDocumentAndTheirEventAndTimerMonitorsFire()
        {
            string script = "<script type='text/ecmascript'><![CDATA[" +
                "var clicks = 0;" +
                "document.getElementById('r1').setAttribute('fill', 'yellow');" +
                "function count(evt) { clicks++; evt.target.setAttribute('width', String(40 + clicks * 10)); }" +
                "document.getElementById('r2').addEventListener('mousedown', function (evt) {" +
                "  evt.currentTarget.setAttribute('height', String(evt.clientY)); }, false);" +
                "setTimeout(\"document.getElementById('c1').setAttribute('r', '5')\", 10);" +
                "]]></script>";
            // The author style sheet is removed so that the script's yellow fill on r1 is not
            // overridden by the .hot rule. ctl gains an onclick that calls count.
            string svg = Write("doc.svg", Doc.Replace("{0}", script).Replace("<style type='text/css'>.hot { fill: #00ff00 }</style>", "")
                .Replace("id='ctl'", "id='ctl' onclick='count(evt)'"));
            using (Form form = new Form())
            {
                SVGPanel panel = NewPanel(form, 300, 200);
                // ctl must become a Button so that a click on it can run its onclick.
                panel.SvgEmbeddedControl += (s, e) => e.EmbeddedControl = new Button { Name = e.DomElem.Id };
                panel.Load(svg);
                Assert.Equal("yellow", panel.GetElementByID("r1").GetAttribute("fill"));
                Assert.True(Near(Shot(panel).GetPixel(30, 30), 255, 255, 0));

                // With no zoom or shift, clientY equals the panel's y, so the listener writes
                // height "33".
                Mouse(panel, "OnMouseDown", 80, 33);
                Assert.Equal("33", panel.GetElementByID("r2").GetAttribute("height"));

                Button button = (Button)panel.GetControlByID("ctl");
                ControlTests.Call(button, "OnMouseClick", typeof(MouseEventArgs), new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
                // count sets width to 40 + clicks * 10: 50 after the first click, 60 after the
                // second.
                Assert.Equal("50", panel.GetElementByID("ctl").GetAttribute("width"));
                ControlTests.Call(button, "OnMouseClick", typeof(MouseEventArgs), new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
                Assert.Equal("60", panel.GetElementByID("ctl").GetAttribute("width"));

                // Messages are pumped for up to five seconds so that the 10 ms setTimeout can run
                // and shrink c1.
                DateTime until = DateTime.Now.AddSeconds(5);
                while (panel.GetElementByID("c1").GetAttribute("r") != "5" && DateTime.Now < until)
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
                Assert.Equal("5", panel.GetElementByID("c1").GetAttribute("r"));
                Thread.Sleep(100);   // the redraw held back while the timer's code ran
                // (150,17) is 13 from c1's centre: inside the old radius of 20, outside the new
                // radius of 5.
                Assert.True(Near(Shot(panel).GetPixel(150, 17), 255, 255, 255), "the circle shrank");
            }
        }

        /// <summary>A script reads a font's externalResourcesRequired as an animated boolean.</summary>
        [Fact]
        public void ScriptReadsTheFontsExternalResourcesRequired()
        {
            string script = "<script type='text/ecmascript'><![CDATA[" +
                "var e = document.getElementById('f').externalResourcesRequired;" +
                "document.getElementById('r2').setAttribute('fill', e.baseVal + ' ' + e.animVal);]]></script>";
            // The font element carries externalResourcesRequired='true', which the script reads as
            // baseVal and animVal.
            string svg = Write("doc.svg", Doc.Replace("{0}", "<font id='f' externalResourcesRequired='true'/>" + script));
            using (Form form = new Form())
            {
                SVGPanel panel = NewPanel(form, 300, 200);
                panel.Load(svg);
                // The script writes "baseVal animVal" into r2's fill, so both values must read
                // true.
                Assert.Equal("true true", panel.GetElementByID("r2").GetAttribute("fill"));
            }
        }

        [Fact]
        public void AFailingEventScriptStillRedrawsItsChanges()
        {
            // The handler sets r2's fill and then calls an undefined function, which makes the
            // script fail after the change.
            string svg = Write("doc.svg", Doc.Replace("{0}", "<script type='text/ecmascript'><![CDATA[var a = 1;]]></script>")
                .Replace("id='r2'", "id='r2' onclick=\"evt.target.setAttribute('fill', 'blue'); missing();\""));
            using (Form form = new Form())
            {
                SVGPanel panel = NewPanel(form, 300, 200);
                panel.Load(svg);
                Mouse(panel, "OnMouseDown", 80, 30);
                // Press and release at the same point produce the click that runs the handler.
                Mouse(panel, "OnMouseUp", 80, 30);
                Assert.Equal("blue", panel.GetElementByID("r2").GetAttribute("fill"));
                Assert.True(Near(Shot(panel).GetPixel(80, 30), 0, 0, 255), "redrawn: " + Shot(panel).GetPixel(80, 30));
            }
        }
    }
}
