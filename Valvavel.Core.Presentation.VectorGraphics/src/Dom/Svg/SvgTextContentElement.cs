using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml;

namespace Valvavel.Core.Presentation.VectorGraphics.Dom.Svg
{
    public interface ISvgTextPositioningElement { }
    public interface ISvgTSpanElement { }
    public interface ISvgTRefElement { }

    /// <summary>
    /// Base of the text elements. It can outline its own characters: GetGraphicsPath adds the
    /// text at the current text position and moves that position on by the text's advance.
    /// </summary>
    public class SvgTextContentElement : SvgTransformableElement
    {
        private static readonly Regex _spaceRegex = new Regex(@"\s+", RegexOptions.Compiled);

        /// <summary>The Graphics the text is measured with (its DPI turns pt into pixels).</summary>
        public Graphics grfx;

        protected GraphicsPath _gp;

        public SvgTextContentElement(string prefix, string localname, string ns, SvgDocument doc)
            : base(prefix, localname, ns, doc)
        {
        }

        /// <summary>Outlines this element's text starting at ctp; ctp ends after the text.</summary>
        protected virtual void GetGraphicsPath(ref PointF ctp)
        {
            _gp = new GraphicsPath();
            SvgTextPositioningElement positioning = this as SvgTextPositioningElement;
            if (positioning != null)
            {
                ctp = GetCurrentTextPosition(positioning, ctp);
            }
            AddGraphicsPath(ref ctp, TrimText(this.InnerText));
        }

        /// <summary>
        /// x and y (when given) replace the current position, dx and dy move it.
        /// </summary>
        protected PointF GetCurrentTextPosition(SvgTextPositioningElement element, PointF p)
        {
            string value = element.GetAttribute("x");
            if (value.Length > 0)
            {
                p.X = (float)new SvgLength(element, "x", SvgLengthDirection.Horizontal, FirstItem(value)).Value;
            }
            value = element.GetAttribute("y");
            if (value.Length > 0)
            {
                p.Y = (float)new SvgLength(element, "y", SvgLengthDirection.Vertical, FirstItem(value)).Value;
            }
            value = element.GetAttribute("dx");
            if (value.Length > 0)
            {
                p.X += (float)new SvgLength(element, "dx", SvgLengthDirection.Horizontal, FirstItem(value)).Value;
            }
            value = element.GetAttribute("dy");
            if (value.Length > 0)
            {
                p.Y += (float)new SvgLength(element, "dy", SvgLengthDirection.Vertical, FirstItem(value)).Value;
            }
            return p;
        }

        private static string FirstItem(string list)
        {
            string[] items = list.Split(new char[] { ' ', ',', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            return items.Length > 0 ? items[0] : "0";
        }

        /// <summary>
        /// Adds the text's outline with its baseline at ctp, in the element's font, and moves ctp
        /// on by the measured width (text-anchor middle and end shift the start back).
        /// </summary>
        protected void AddGraphicsPath(ref PointF ctp, string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            if (_gp == null)
            {
                _gp = new GraphicsPath();
            }
            float fontSize = 12f;
            try
            {
                fontSize = (float)new SvgLength(this, "font-size", SvgLengthDirection.Vertical, GetPropertyValue("font-size")).Value;
            }
            catch (SvgException)
            {
            }
            FontStyle style = FontStyle.Regular;
            string weight = GetPropertyValue("font-weight");
            if (weight == "bold" || weight == "bolder" || weight == "700" || weight == "800" || weight == "900")
            {
                style |= FontStyle.Bold;
            }
            if (GetPropertyValue("font-style") == "italic")
            {
                style |= FontStyle.Italic;
            }
            FontFamily family = GetFontFamily(GetPropertyValue("font-family"));
            using (StringFormat format = new StringFormat(StringFormat.GenericTypographic))
            {
                format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
                float ascent = fontSize * family.GetCellAscent(style) / family.GetEmHeight(style);
                float width;
                using (System.Drawing.Font font = new System.Drawing.Font(family, fontSize, style, GraphicsUnit.Pixel))
                using (Bitmap bmp = new Bitmap(1, 1))
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    width = g.MeasureString(text, font, new PointF(0, 0), format).Width;
                }
                string anchor = GetPropertyValue("text-anchor");
                float startX = ctp.X;
                if (anchor == "middle") startX -= width / 2;
                else if (anchor == "end") startX -= width;
                _gp.AddString(text, family, (int)style, fontSize, new PointF(startX, ctp.Y - ascent), format);
                ctp.X = startX + width;
            }
        }

        private static FontFamily GetFontFamily(string families)
        {
            foreach (string name in families.Split(','))
            {
                string trimmed = name.Trim(' ', '\'', '"');
                switch (trimmed.ToLowerInvariant())
                {
                    case "serif": return FontFamily.GenericSerif;
                    case "sans-serif": return FontFamily.GenericSansSerif;
                    case "monospace": return FontFamily.GenericMonospace;
                }
                try
                {
                    return new FontFamily(trimmed);
                }
                catch (ArgumentException)
                {
                }
            }
            return FontFamily.GenericSansSerif;
        }

        /// <summary>
        /// White space as xml:space="default" treats it: line breaks removed, tabs made spaces,
        /// runs of spaces made one, leading and trailing spaces dropped. xml:space="preserve" only
        /// turns line breaks and tabs into spaces.
        /// </summary>
        protected string TrimText(string text)
        {
            if (text == null)
            {
                return string.Empty;
            }
            if (GetAttribute("xml:space") == "preserve")
            {
                return text.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ').Replace('\t', ' ');
            }
            text = text.Replace("\r", string.Empty).Replace("\n", string.Empty).Replace('\t', ' ');
            return _spaceRegex.Replace(text, " ").Trim();
        }
    }
}
