using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.Text
{
    /// <summary>Where the glyphs sit relative to the path.</summary>
    public enum TextPosition { OverPath, CenterPath, UnderPath }

    /// <summary>
    /// Lays a text out along a path: each character is placed at its distance along the path
    /// (after the start offset) and turned to the path's direction there.
    /// </summary>
    public class TextOnPathUtil
    {
        private string _text = string.Empty;
        private System.Drawing.Font _font = new System.Drawing.Font("Arial", 10f);
        private Color _pathColor = Color.Black;
        private PathData _pathData;
        private SvgLength _pathAlign;
        private int _letterSpacePercentage = 100;
        private TextPosition _textPathPosition = TextPosition.OverPath;

        public string TextTOP { get { return _text; } set { _text = value ?? string.Empty; } }
        public System.Drawing.Font FontTOP { get { return _font; } set { _font = value; } }
        public Color PathColorTOP { get { return _pathColor; } set { _pathColor = value; } }
        public PathData PathDataTOP { get { return _pathData; } set { _pathData = value; } }
        /// <summary>The start offset along the path (startOffset); null starts at the path's start.</summary>
        public SvgLength PathAlignTOP { get { return _pathAlign; } set { _pathAlign = value; } }
        /// <summary>Advance of each character in percent of its width as MeasureString gives it.</summary>
        public int LetterSpacePercentage { get { return _letterSpacePercentage; } set { _letterSpacePercentage = value; } }
        public TextPosition TextPathPosition { get { return _textPathPosition; } set { _textPathPosition = value; } }

        /// <summary>The outline of the placed text, or null when there is no path.</summary>
        public GraphicsPath DrawTextOnPath(Graphics graphics)
        {
            // Fewer than two points give no direction to follow.
            if (_pathData == null || _pathData.Points == null || _pathData.Points.Length < 2)
            {
                return null;
            }
            List<PointF> points = new List<PointF>();
            using (GraphicsPath flat = new GraphicsPath(_pathData.Points, _pathData.Types))
            {
                // Curves become a polyline with a 0.25 flatness tolerance, so the distances below
                // are chord lengths.
                flat.Flatten(new Matrix(), 0.25f);
                points.AddRange(flat.PathPoints);
            }
            // distances[i] is the path length from the first point to points[i].
            List<float> distances = new List<float> { 0 };
            for (int i = 1; i < points.Count; i++)
            {
                float dx = points[i].X - points[i - 1].X, dy = points[i].Y - points[i - 1].Y;
                distances.Add(distances[i - 1] + (float)Math.Sqrt(dx * dx + dy * dy));
            }

            GraphicsPath result = new GraphicsPath();
            Bitmap scratch = null;
            // Without a caller Graphics, a 1x1 bitmap supplies one for measuring. Only that one is
            // disposed in finally.
            Graphics g = graphics;
            if (g == null)
            {
                scratch = new Bitmap(1, 1);
                g = Graphics.FromImage(scratch);
            }
            try
            {
                // Converts point size to pixels at the device's vertical resolution: 10 pt at 96
                // dpi is about 13.33 px.
                float emSize = _font.SizeInPoints * g.DpiY / 72f;
                float ascent = emSize * _font.FontFamily.GetCellAscent(_font.Style) / _font.FontFamily.GetEmHeight(_font.Style);
                // AddString puts the cell top at the origin. OverPath lifts the glyph by its
                // ascent so the baseline lies on the path, CenterPath lifts it by half, and
                // UnderPath hangs it below.
                float baseline = _textPathPosition == TextPosition.OverPath ? -ascent
                    : _textPathPosition == TextPosition.CenterPath ? -ascent / 2 : 0;
                // Value is taken as a length along the path with no unit conversion.
                float position = _pathAlign == null ? 0 : (float)_pathAlign.Value;
                foreach (char ch in _text)
                {
                    string s = ch.ToString();
                    // Each character is measured alone, so no pair kerning applies. The unpadded
                    // width is used to centre the glyph.
                    float width = g.MeasureString(s, _font, PointF.Empty, StringFormat.GenericTypographic).Width;
                    // The advance is taken from the padded (default) measure.
                    float advance = g.MeasureString(s, _font).Width * _letterSpacePercentage / 100f;
                    float middle = position + width / 2;
                    // Stops at the first character whose centre passes the end of the path; the
                    // rest are dropped.
                    if (middle > distances[distances.Count - 1])
                    {
                        break;
                    }
                    // Characters centred before the start of the path are skipped but still
                    // advance position.
                    if (middle >= 0)
                    {
                        int segment = 1;
                        // Finds the first segment that ends at or beyond middle. Since middle is
                        // at most the total length, the search stays within the path.
                        while (segment < distances.Count - 1 && distances[segment] < middle)
                        {
                            segment++;
                        }
                        PointF a = points[segment - 1], b = points[segment];
                        float length = distances[segment] - distances[segment - 1];
                        // A zero-length segment from duplicate points gives t = 0 instead of a
                        // division by zero.
                        float t = length == 0 ? 0 : (middle - distances[segment - 1]) / length;
                        PointF at = new PointF(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t);
                        // In degrees, as Matrix.Rotate takes them. Because y grows downward,
                        // positive angles turn clockwise on screen.
                        float angle = (float)(Math.Atan2(b.Y - a.Y, b.X - a.X) * 180 / Math.PI);
                        using (GraphicsPath glyph = new GraphicsPath())
                        {
                            glyph.AddString(s, _font.FontFamily, (int)_font.Style, emSize,
                                new PointF(-width / 2, baseline), StringFormat.GenericTypographic);
                            using (Matrix m = new Matrix())
                            {
                                m.Translate(at.X, at.Y);
                                // Rotate prepends by default, so the glyph turns about its centre
                                // first and is then moved to the path point.
                                m.Rotate(angle);
                                glyph.Transform(m);
                            }
                            // false keeps each glyph a separate figure.
                            result.AddPath(glyph, false);
                        }
                    }
                    position += advance;
                }
            }
            finally
            {
                if (scratch != null)
                {
                    g.Dispose();
                    scratch.Dispose();
                }
            }
            return result;
        }
    }
}
