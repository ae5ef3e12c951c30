using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi
{
    /// <summary>A saved state of a GraphicsWrapper's Graphics.</summary>
    public class GraphicsStateWrapper
    {
        private readonly GraphicsState _state;

        public GraphicsStateWrapper(GraphicsState state)
        {
            _state = state;
        }

        public GraphicsState State
        {
            get { return _state; }
        }
    }

    /// <summary>
    /// The Graphics the renderer draws on; every drawing call names the node it draws for.
    /// </summary>
    public class GraphicsWrapper : IDisposable
    {
        private readonly Graphics _graphics;

        /// <summary>
        /// The wrapper owns the Graphics it creates, and Dispose releases it. The image stays the
        /// caller's.
        /// </summary>
        public GraphicsWrapper(Image image)
        {
            _graphics = Graphics.FromImage(image);
            _graphics.SmoothingMode = SmoothingMode.AntiAlias;
            _graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
        }

        private GraphicsWrapper(Graphics graphics)
        {
            _graphics = graphics;
            _graphics.SmoothingMode = SmoothingMode.AntiAlias;
            _graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
        }

        /// <summary>Draws on a device context; the wrapper owns the Graphics it makes.</summary>
        public static GraphicsWrapper FromHdc(IntPtr hdc, bool isStatic)
        {
            return new GraphicsWrapper(Graphics.FromHdc(hdc));
        }

        public void Clear(Color color)
        {
            _graphics.Clear(color);
        }

        public Graphics Graphics
        {
            get { return _graphics; }
        }

        public Matrix Transform
        {
            get { return _graphics.Transform; }
            set { _graphics.Transform = value; }
        }

        public GraphicsStateWrapper Save()
        {
            return new GraphicsStateWrapper(_graphics.Save());
        }

        /// <summary>
        /// A null state is ignored. GDI+ Restore also drops every state saved after the one given.
        /// </summary>
        public void Restore(GraphicsStateWrapper state)
        {
            if (state != null)
            {
                _graphics.Restore(state.State);
            }
        }

        /// <summary>
        /// Intersect only narrows the clip, so repeated calls add up. Use Save and Restore to widen
        /// it again.
        /// </summary>
        public void SetClip(GraphicsPath path)
        {
            _graphics.SetClip(path, CombineMode.Intersect);
        }

        /// <summary>
        /// Moves only the clip region. The transform is left as it is.
        /// </summary>
        public void TranslateClip(float dx, float dy)
        {
            _graphics.TranslateClip(dx, dy);
        }

        public void TranslateTransform(float dx, float dy)
        {
            _graphics.TranslateTransform(dx, dy);
        }

        public void ScaleTransform(float sx, float sy)
        {
            _graphics.ScaleTransform(sx, sy);
        }

        public void RotateTransform(float angle)
        {
            _graphics.RotateTransform(angle);
        }

        public void FillPath(GraphicsNode node, Brush brush, GraphicsPath path)
        {
            _graphics.FillPath(brush, path);
        }

        public void DrawPath(GraphicsNode node, Pen pen, GraphicsPath path)
        {
            _graphics.DrawPath(pen, path);
        }

        public void DrawImage(GraphicsNode node, Image image, Rectangle destRect, float srcX, float srcY,
            float srcWidth, float srcHeight, GraphicsUnit graphicsUnit, ImageAttributes imageAttributes)
        {
            _graphics.DrawImage(image, destRect, srcX, srcY, srcWidth, srcHeight, graphicsUnit, imageAttributes);
        }

        /// <summary>
        /// The image or device context the wrapper draws on is not released here.
        /// </summary>
        public void Dispose()
        {
            _graphics.Dispose();
        }
    }
}
