using System.Drawing;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg.Rendering;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi;
using Valvavel.Core.Presentation.VectorGraphics.UnitTests.Renderer;
using Xunit;

namespace VectorGraphics.Tests
{
    public class AnimationTests
    {
        private static string Describe(Color c)
        {
            // Colour channels are rounded to the nearest multiple of 128 (the half-way colour
            // comes out as 127 or 128).
            if (c.A == 0) return "none";
            return string.Format("#{0:x2}{1:x2}{2:x2}", Round(c.R), Round(c.G), Round(c.B));
        }

        private static int Round(int v)
        {
            return v >= 192 ? 255 : v >= 64 ? 128 : 0;
        }

        /// <summary>
        /// animate, animateColor, animateTransform, animateMotion with mpath and set, run by the
        /// renderer's GraphicsAnimationServer at document times 0 s and 5 s (of 10 s).
        /// </summary>
        [Theory]
        [InlineData(10, 10, "#ff0000", "none")]      // animate x: 0 -> 100
        [InlineData(60, 10, "none", "#ff0000")]
        [InlineData(10, 50, "#ff0000", "#800080")]   // animateColor: red -> blue
        [InlineData(60, 90, "none", "#008000")]      // animateTransform translate
        [InlineData(60, 130, "none", "#000080")]     // animateMotion along mpath
        [InlineData(10, 170, "none", "#ff00ff")]     // set visibility from 4 s
        public void AnimatedDocumentDiffersAtTwoTimes(int x, int y, string at0, string at5)
        {
            SvgDocument doc = new SvgDocument(null);
            doc.Load(RenderTests.Sample("animation.svg"));
            GdiRenderer renderer = new GdiRenderer();
            RenderingNode root = renderer.BuildTreeFromDOM(doc);

            renderer.AnimationServer.ProcessAnimationAt(0);
            renderer.Render(root);
            Bitmap start = (Bitmap)renderer.RasterImage.Clone();
            renderer.AnimationServer.ProcessAnimationAt(5);
            renderer.Render(root);
            Bitmap middle = renderer.RasterImage;

            Assert.Equal(at0, Describe(start.GetPixel(x, y)));
            Assert.Equal(at5, Describe(middle.GetPixel(x, y)));
            Assert.False(new BitmapComparator().Compare(start, middle));
        }
    }
}
