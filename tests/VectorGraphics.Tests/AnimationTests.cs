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

        /// <summary>Loads the body into a 200 x 100 document, runs its animations to the given time and renders it.</summary>
        private static Bitmap RenderAt(string body, double seconds)
        {
            string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "vganim-" + System.Guid.NewGuid().ToString("N") + ".svg");
            System.IO.File.WriteAllText(path, "<svg xmlns='http://www.w3.org/2000/svg' width='200' height='100'>" + body + "</svg>");
            SvgDocument doc = new SvgDocument(null);
            doc.Load(path);
            GdiRenderer renderer = new GdiRenderer();
            RenderingNode root = renderer.BuildTreeFromDOM(doc);
            renderer.AnimationServer.ProcessAnimationAt(seconds);
            renderer.Render(root);
            return renderer.RasterImage;
        }

        /// <summary>animateMotion with only "to" starts from where the target is.</summary>
        [Fact]
        public void MotionWithoutFromStartsAtTheTarget()
        {
            Bitmap image = RenderAt("<rect width='20' height='20' fill='#ff0000'>" +
                "<animateMotion to='100,50' dur='10s' fill='freeze'/></rect>", 5);
            Assert.Equal("none", Describe(image.GetPixel(10, 10)));
            Assert.Equal("#ff0000", Describe(image.GetPixel(60, 35)));
        }

        /// <summary>skewX by 45 degrees moves each row right by its height.</summary>
        [Fact]
        public void AnimatedSkewTurnsTheAngleIntoAShear()
        {
            Bitmap image = RenderAt("<rect width='20' height='40' fill='#ff0000'>" +
                "<animateTransform attributeName='transform' type='skewX' from='45' to='45' dur='10s' fill='freeze'/></rect>", 5);
            Assert.Equal("#ff0000", Describe(image.GetPixel(40, 30)));
            Assert.Equal("none", Describe(image.GetPixel(10, 30)));
        }

        /// <summary>Before its begin, animateTransform leaves the target's own transform in place.</summary>
        [Fact]
        public void TransformStaysBeforeTheAnimationBegins()
        {
            Bitmap image = RenderAt("<rect transform='translate(50,0)' width='20' height='20' fill='#ff0000'>" +
                "<animateTransform attributeName='transform' type='translate' from='0,50' to='0,50' begin='5s' dur='10s'/></rect>", 0);
            Assert.Equal("#ff0000", Describe(image.GetPixel(60, 10)));
        }

        /// <summary>A cleared server has nothing left to run and keeps working.</summary>
        [Fact]
        public void ClearedAnimationServerProcessesNothing()
        {
            GdiRenderer renderer = new GdiRenderer();
            SvgDocument doc = new SvgDocument(null);
            doc.Load(RenderTests.Sample("animation.svg"));
            renderer.BuildTreeFromDOM(doc);
            renderer.AnimationServer.Clear();
            Assert.False(renderer.AnimationServer.ProcessAnimationAt(5));
        }
    }
}
