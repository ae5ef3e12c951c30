using System;
using System.Drawing;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Xunit;

namespace VectorGraphics.Tests
{
    public class PaintServerTests
    {
        private static Bitmap _paint;
        private static Bitmap PaintSample
        {
            // Rendered on first use and shared by every row of both theories, so each row must
            // only read pixels from it.
            get { return _paint ?? (_paint = RenderTests.RenderFile(RenderTests.Sample("paint.svg"))); }
        }

        /// <summary>
        /// Alpha must be above 200, so a transparent pixel whose RGB happens to match cannot pass.
        /// The tolerance is inclusive per channel: with 3, a target red of 255 accepts 252 and up.
        /// </summary>
        private static bool Near(Color c, int r, int g, int b, int tolerance)
        {
            return c.A > 200 && Math.Abs(c.R - r) <= tolerance && Math.Abs(c.G - g) <= tolerance && Math.Abs(c.B - b) <= tolerance;
        }

        [Theory]
        [InlineData(50, 50, 0, 0, 255)]      // inside the clip path
        [InlineData(112, 12, 0, 0, 0)]       // pattern tile, black square
        [InlineData(80, 150, 255, 0, 0)]     // end marker
        [InlineData(20, 150, 255, 0, 0)]     // start marker
        [InlineData(130, 130, 255, 128, 0)]  // image from a file
        [InlineData(175, 125, 0, 128, 255)]  // image from a data: URI
        [InlineData(14, 184, 128, 0, 128)]   // SVG font glyph
        public void ClipPatternMarkerImageAndFontRender(int x, int y, int r, int g, int b)
        {
            Color c = PaintSample.GetPixel(x, y);
            Assert.True(Near(c, r, g, b, 3), string.Format("({0},{1}) is {2}", x, y, c));
        }

        [Theory]
        [InlineData(5, 5)]      // clipped away from the blue rect
        [InlineData(117, 12)]   // pattern tile, empty square
        [InlineData(50, 170)]   // no glyph between lines of text
        public void OutsidePaintedAreasStaysTransparent(int x, int y)
        {
            // The check is for exactly zero alpha, with no tolerance.
            Assert.Equal(0, PaintSample.GetPixel(x, y).A);
        }

        /// <summary>
        /// The region of -50% and 200% widens the 40 px square's box by 20 px on each side, giving
        /// 0..80. That covers the whole canvas, so probes such as (5,5) and (65,40) can be painted.
        /// </summary>
        private static Bitmap Filtered(string primitives)
        {
            return RenderTests.RenderXml("<svg xmlns='http://www.w3.org/2000/svg' xmlns:xlink='http://www.w3.org/1999/xlink' width='80' height='80'>" +
                "<defs><filter id='f' x='-50%' y='-50%' width='200%' height='200%'>" + primitives + "</filter></defs>" +
                "<rect x='20' y='20' width='40' height='40' fill='#ff0000' filter='url(#f)'/></svg>");
        }

        /// <summary>
        /// Each primitive on a red 40x40 square at (20,20): the probe pixel has the colour (or,
        /// with a negative red, only the alpha range) the primitive gives it.
        /// </summary>
        [Theory]
        [InlineData("<feFlood flood-color='#00ff00'/>", 5, 5, 0, 255, 0)]
        [InlineData("<feOffset dx='10'/>", 65, 40, 255, 0, 0)]
        [InlineData("<feOffset dx='10'/>", 25, 40, -1, 0, 10)]
        [InlineData("<feGaussianBlur stdDeviation='4'/>", 18, 40, -1, 30, 220)]
        [InlineData("<feMorphology operator='dilate' radius='4'/>", 17, 40, 255, 0, 0)]
        [InlineData("<feColorMatrix type='saturate' values='0'/>", 40, 40, 54, 54, 54)]
        [InlineData("<feColorMatrix type='matrix' values='1 0 0 0 0  0 1 0 0 1  0 0 1 0 0  0 0 0 1 0'/>", 40, 40, 255, 255, 0)]
        [InlineData("<feComponentTransfer><feFuncR type='discrete' tableValues='0 1'/></feComponentTransfer>", 40, 40, 255, 0, 0)]
        [InlineData("<feComponentTransfer><feFuncR type='table' tableValues='0 0'/><feFuncG type='linear' slope='0' intercept='1'/></feComponentTransfer>", 40, 40, 0, 255, 0)]
        [InlineData("<feFlood flood-color='#0000ff' result='b'/><feBlend in='SourceGraphic' in2='b' mode='screen'/>", 40, 40, 255, 0, 255)]
        [InlineData("<feFlood flood-color='#00ff00' result='g'/><feComposite in='g' in2='SourceGraphic' operator='in'/>", 40, 40, 0, 255, 0)]
        [InlineData("<feFlood flood-color='#00ff00' result='g'/><feComposite in='g' in2='SourceGraphic' operator='in'/>", 10, 10, -1, 0, 10)]
        [InlineData("<feConvolveMatrix order='3' kernelMatrix='0 0 0 0 0 0 0 0 1'/>", 40, 40, 255, 0, 0)]
        [InlineData("<feDiffuseLighting lighting-color='#ffffff'><feDistantLight azimuth='45' elevation='60'/></feDiffuseLighting>", 40, 40, 221, 221, 221)]
        [InlineData("<feSpecularLighting lighting-color='#ffffff' specularExponent='1'><feDistantLight azimuth='0' elevation='90'/></feSpecularLighting>", 40, 40, 255, 255, 255)]
        [InlineData("<feDiffuseLighting lighting-color='#ffffff'><feSpotLight x='20' y='20' z='50' pointsAtX='20' pointsAtY='20' pointsAtZ='0' limitingConeAngle='20'/></feDiffuseLighting>", 40, 40, 255, 255, 255)]
        [InlineData("<feDiffuseLighting lighting-color='#ffffff'><fePointLight x='20' y='20' z='50'/></feDiffuseLighting>", 40, 40, 255, 255, 255)]
        [InlineData("<feFlood flood-color='#ffff00' result='m'/><feDisplacementMap in='SourceGraphic' in2='m' scale='20' xChannelSelector='R' yChannelSelector='G'/>", 55, 55, -1, 0, 10)]
        [InlineData("<feImage xlink:href='{0}'/>", 40, 40, 255, 128, 0)]
        [InlineData("<feOffset dx='10' result='o'/><feMerge><feMergeNode in='SourceGraphic'/><feMergeNode in='o'/></feMerge>", 65, 40, 255, 0, 0)]
        [InlineData("<feFlood flood-color='#0000ff' x='0' y='0' width='10' height='10' result='t'/><feTile in='t'/>", 70, 70, 0, 0, 255)]
        [InlineData("<feTurbulence baseFrequency='0.05' numOctaves='2' type='fractalNoise'/>", 40, 40, -1, 1, 254)]
        public void FilterPrimitivesApply(string primitives, int x, int y, int r, int g, int b)
        {
            // Only the feImage row holds the "{0}" placeholder; every other row passes through
            // unchanged.
            Color c = Filtered(primitives.Replace("{0}", RenderTests.Sample("orange.png"))).GetPixel(x, y);
            if (r < 0)
            {
                // Only the alpha range is checked: g..b.
                Assert.True(c.A >= g && c.A <= b, string.Format("({0},{1}) is {2}", x, y, c));
            }
            else
            {
                Assert.True(Near(c, r, g, b, 3), string.Format("({0},{1}) is {2}", x, y, c));
            }
        }

        /// <summary>The vertical pass blurs the square's top and bottom edges like the horizontal one.</summary>
        [Fact]
        public void GaussianBlurIsTheSameAcrossBothAxes()
        {
            Bitmap bmp = Filtered("<feGaussianBlur stdDeviation='4'/>");
            // The probes sit at the same distances around the edges at 20 and 60, taken along row
            // 40 and down column 40. Equal alpha at each distance means both passes spread alike.
            foreach (int i in new[] { 15, 18, 21, 58, 61, 64 })
            {
                int h = bmp.GetPixel(i, 40).A, v = bmp.GetPixel(40, i).A;
                Assert.True(Math.Abs(h - v) <= 3, string.Format("{0}: across {1}, down {2}", i, h, v));
            }
        }

        /// <summary>With the filter region on the square, erode eats its edges on all four sides.</summary>
        [Fact]
        public void ErodeTakesTheEdgesAway()
        {
            // A bounding-box region of 0,0,1,1 is the square itself, 20..60. Erode radius 4 keeps
            // roughly 24..56, so 18 lies outside the square and 57 falls in the eroded band.
            Bitmap bmp = RenderTests.RenderXml("<svg xmlns='http://www.w3.org/2000/svg' width='80' height='80'>" +
                "<defs><filter id='f' x='0' y='0' width='1' height='1'><feMorphology operator='erode' radius='4'/></filter></defs>" +
                "<rect x='20' y='20' width='40' height='40' fill='#ff0000' filter='url(#f)'/></svg>");
            // The centre has to stay red, so the transparent probes cannot pass just because the
            // whole square vanished.
            Assert.True(Near(bmp.GetPixel(40, 40), 255, 0, 0, 3), bmp.GetPixel(40, 40).ToString());
            foreach (Point p in new[] { new Point(18, 40), new Point(40, 18), new Point(57, 40), new Point(40, 57) })
                Assert.True(bmp.GetPixel(p.X, p.Y).A == 0, string.Format("{0} is {1}", p, bmp.GetPixel(p.X, p.Y)));
        }
    }
}
