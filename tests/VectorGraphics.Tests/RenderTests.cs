/*
 * Renders SVG documents to bitmaps through GdiRenderer by building a rendering tree from the DOM,
 * rendering it, and reading RasterImage. The tests then check colour and alpha at chosen points.
 * shapes.svg is rendered once on first use and shared by most tests through a static property. The
 * last test checks BitmapComparator against identical and altered renderings.
 */
using System.Drawing;
using System.IO;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg.Rendering;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi;
using Valvavel.Core.Presentation.VectorGraphics.UnitTests.Renderer;
using Xunit;

namespace VectorGraphics.Tests
{
    public class RenderTests
    {
        internal static string Sample(string name)
        {
            // Samples are read from a "samples" folder under the test's base directory, so the
            // files must be copied beside the test output.
            return Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "samples", name);
        }

        /// <summary>
        /// The tree must be built before Render, and RasterImage is read only after rendering.
        /// </summary>
        internal static Bitmap Render(SvgDocument doc)
        {
            GdiRenderer renderer = new GdiRenderer();
            RenderingNode root = renderer.BuildTreeFromDOM(doc);
            renderer.Render(root);
            return renderer.RasterImage;
        }

        internal static Bitmap RenderFile(string path)
        {
            SvgDocument doc = new SvgDocument(null);
            doc.Load(path);
            return Render(doc);
        }

        private static Bitmap _shapes;
        /// <summary>
        /// Rendered lazily on first access and reused across tests, so no test may draw on or alter
        /// this bitmap.
        /// </summary>
        private static Bitmap Shapes
        {
            get { return _shapes ?? (_shapes = RenderFile(Sample("shapes.svg"))); }
        }

        [Theory]
        [InlineData(12, 25, 255, 0, 0, 40)]      // linear gradient: red end
        [InlineData(88, 25, 0, 0, 255, 40)]      // linear gradient: blue end
        [InlineData(150, 30, 255, 255, 0, 40)]   // radial gradient: yellow centre
        [InlineData(150, 5, 0, 0, 0, 10)]        // circle stroke from attributes
        [InlineData(50, 80, 0, 255, 0, 0)]       // ellipse fill from style
        [InlineData(145, 80, 255, 0, 0, 10)]     // line stroke
        [InlineData(25, 125, 0, 0, 255, 40)]     // polyline stroke
        [InlineData(130, 120, 255, 165, 0, 0)]   // polygon
        [InlineData(20, 165, 0, 128, 128, 0)]    // path with an arc
        [InlineData(55, 175, 0, 128, 128, 0)]    // inside the arc's bulge
        [InlineData(105, 155, 0, 0, 128, 0)]     // g with translate and scale, fill inherited
        [InlineData(140, 160, 128, 0, 128, 0)]   // use at x=15 in the scaled group
        public void ShapesRenderToBitmap(int x, int y, int r, int g, int b, int tolerance)
        {
            Color c = Shapes.GetPixel(x, y);
            // Alpha above 200 makes sure the point was painted; each channel may differ by at most
            // the tolerance, inclusive, and a tolerance of 0 demands the exact colour.
            Assert.True(c.A > 200 && System.Math.Abs(c.R - r) <= tolerance && System.Math.Abs(c.G - g) <= tolerance
                && System.Math.Abs(c.B - b) <= tolerance, string.Format("({0},{1}) is {2}", x, y, c));
        }

        [Theory]
        [InlineData(40, 120)]   // inside the polyline, which has fill="none"
        [InlineData(125, 160)]  // between the group's rect and the used tile
        [InlineData(195, 5)]    // background
        public void UnpaintedAreasStayTransparent(int x, int y)
        {
            // Alpha 0 means nothing at all was drawn at that point.
            Assert.Equal(0, Shapes.GetPixel(x, y).A);
        }

        [Fact]
        public void OpacityScalesTheElementsAlpha()
        {
            Color c = Shapes.GetPixel(185, 185);
            // An opacity of about 0.5 gives an alpha near 127.5, which is why 125..129 is
            // accepted; the colour itself stays pure blue.
            Assert.True(c.B > 250 && c.R < 5 && c.A >= 125 && c.A <= 129, c.ToString());
        }

        [Fact]
        public void TextIsDrawn()
        {
            // Counts the mostly opaque pixels in a 35x16 box where the text lies; more than 30
            // shows that glyphs were drawn.
            int dark = 0;
            for (int x = 10; x < 45; x++)
                for (int y = 183; y < 199; y++)
                    if (Shapes.GetPixel(x, y).A > 128) dark++;
            Assert.True(dark > 30, dark.ToString());
        }

        internal static Bitmap RenderXml(string svg)
        {
            SvgDocument doc = new SvgDocument(null);
            doc.LoadXml(svg);
            return Render(doc);
        }

        [Fact]
        public void NestedSvgClipDoesNotClipLaterSiblings()
        {
            // The nested 20x20 svg clips its own content. The later rect at 50..90 must still
            // appear at its centre, (70,70).
            Bitmap bmp = RenderXml("<svg xmlns='http://www.w3.org/2000/svg' width='100' height='100'>" +
                "<svg x='0' y='0' width='20' height='20'><rect width='20' height='20' fill='#0000ff'/></svg>" +
                "<rect x='50' y='50' width='40' height='40' fill='#ff0000'/></svg>");
            Color c = bmp.GetPixel(70, 70);
            Assert.True(c.A > 250 && c.R > 250 && c.B < 5, c.ToString());
        }

        /// <summary>A group's x or y set after loading moves its children once, by the group's offset.</summary>
        [Theory]
        [InlineData("x", 55, 25)]
        [InlineData("y", 25, 55)]
        public void GroupOffsetSetLaterMovesChildrenOnce(string name, int x, int y)
        {
            SvgDocument doc = new SvgDocument(null);
            doc.LoadXml("<svg xmlns='http://www.w3.org/2000/svg' width='100' height='100'>" +
                "<g id='g'><rect x='20' y='20' width='10' height='10' fill='#ff0000'/></g></svg>");
            GdiRenderer renderer = new GdiRenderer();
            RenderingNode root = renderer.BuildTreeFromDOM(doc);
            ((SvgElement)doc.GetElementById("g")).SetAttribute(name, "30");
            renderer.Render(root);
            Assert.True(renderer.RasterImage.GetPixel(x, y).A > 250, renderer.RasterImage.GetPixel(x, y).ToString());
        }

        /// <summary>Fill opacity scales the gradient, and stop-opacity is kept.</summary>
        [Theory]
        [InlineData("fill-opacity='0.5'", "")]
        [InlineData("", "stop-opacity='0.5'")]
        public void GradientFillKeepsOpacity(string fill, string stop)
        {
            // Both stops are the same red, so only opacity can vary; 0.5 of 255 is about 128, and
            // 120..136 is accepted.
            Bitmap bmp = RenderXml("<svg xmlns='http://www.w3.org/2000/svg' width='100' height='20'><defs><linearGradient id='g'>" +
                "<stop offset='0' stop-color='#ff0000' " + stop + "/><stop offset='1' stop-color='#ff0000' " + stop + "/></linearGradient></defs>" +
                "<rect width='100' height='20' fill='url(#g)' " + fill + "/></svg>");
            Color c = bmp.GetPixel(50, 10);
            Assert.True(c.A >= 120 && c.A <= 136 && c.R > 250, c.ToString());
        }

        [Fact]
        public void BitmapComparatorComparesRenderings()
        {
            BitmapComparator comparator = new BitmapComparator();
            Assert.True(comparator.Compare(RenderFile(Sample("shapes.svg")), RenderFile(Sample("shapes.svg"))));
            // Every pixel of the 200x200 rendering is counted in the comparison.
            Assert.Equal(200 * 200, comparator.Count);

            SvgDocument changed = new SvgDocument(null);
            changed.Load(Sample("shapes.svg"));
            ((SvgElement)changed.GetElementsByTagName("ellipse")[0]).SetAttribute("style", "fill:#ff00ff");
            Assert.False(comparator.Compare(Shapes, Render(changed)));
            Assert.True(comparator.DifferenceCount > 1000);
        }
    }
}
