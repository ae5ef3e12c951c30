using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.Text
{
    /// <summary>
    /// The outline of one character, made at the origin; the text node rotates it (vertical
    /// glyph orientation) and moves it to its place on the line.
    /// </summary>
    [Serializable]
    public class SvgGlyph
    {
        private readonly char _char;
        [NonSerialized]
        private GraphicsPath _path;
        private RectangleF _abcRect;

        public SvgGlyph(char ch, Graphics grfx, GraphicsPath path)
        {
            _char = ch;
            _path = path ?? new GraphicsPath();
        }

        public SvgGlyph(char ch, Graphics grfx, System.Drawing.Font font)
        {
            _char = ch;
            _path = new GraphicsPath();
            _path.AddString(ch.ToString(), font.FontFamily, (int)font.Style, font.Size, new PointF(0, 0), StringFormat.GenericTypographic);
        }

        public GraphicsPath Path
        {
            get { return _path; }
        }

        /// <summary>The bounds of the outline as it is now.</summary>
        public RectangleF Bound
        {
            get { return _path.PointCount > 0 ? _path.GetBounds() : RectangleF.Empty; }
        }

        /// <summary>The character's advance box (width and ascent plus descent).</summary>
        public RectangleF ABCRect
        {
            get { return _abcRect; }
            set { _abcRect = value; }
        }

        /// <summary>Rotates the outline by the angle (degrees) about the centre of its box.</summary>
        public void RotateChar(int angle)
        {
            if (angle == 0 || _path.PointCount == 0)
            {
                return;
            }
            RectangleF box = _abcRect.IsEmpty ? Bound : _abcRect;
            using (Matrix m = new Matrix())
            {
                m.RotateAt(angle, new PointF(box.X + box.Width / 2, box.Y + box.Height / 2));
                _path.Transform(m);
            }
        }

        public void TranslateChar(float x, float y)
        {
            using (Matrix m = new Matrix())
            {
                m.Translate(x, y);
                _path.Transform(m);
            }
        }
    }
}
