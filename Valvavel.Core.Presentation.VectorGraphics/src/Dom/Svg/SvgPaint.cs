using System;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Css;

namespace Valvavel.Core.Presentation.VectorGraphics.Dom.Svg
{
    /// <summary>
    /// The numbers are the SVGPaint type codes of the SVG DOM; keep them as they are.
    /// </summary>
    public enum SvgPaintType
    {
        Unknown = 0,
        RgbColor = 1,
        RgbColorIccColor = 2,
        None = 101,
        CurrentColor = 102,
        UriNone = 103,
        UriCurrentColor = 104,
        UriRgbColor = 105,
        UriRgbColorIccColor = 106,
        Uri = 107
    }

    /// <summary>
    /// A fill or stroke value: none, currentColor, a colour, or url(...) with an optional
    /// fallback.
    /// </summary>
    public class SvgPaint
    {
        private SvgPaintType _paintType = SvgPaintType.Unknown;
        private string _uri = string.Empty;
        private RgbColor _rgbColor;

        public SvgPaint(string str)
        {
            str = (str ?? string.Empty).Trim();
            string fallback = str;
            // url( is matched case-sensitively. Quotes round the reference are dropped, so
            // url('#g') gives "#g", and any text after ")" is the fallback, e.g. "url(#g) red"
            // gives UriRgbColor.
            if (str.StartsWith("url("))
            {
                int end = str.IndexOf(')');
                if (end > 0)
                {
                    _uri = str.Substring(4, end - 4).Trim().Trim('\'', '"');
                    fallback = str.Substring(end + 1).Trim();
                }
                if (fallback.Length == 0)
                {
                    _paintType = SvgPaintType.Uri;
                }
                else if (fallback == "none")
                {
                    _paintType = SvgPaintType.UriNone;
                }
                else if (fallback == "currentColor")
                {
                    _paintType = SvgPaintType.UriCurrentColor;
                }
                else
                {
                    _paintType = SvgPaintType.UriRgbColor;
                    // A fallback that is not a colour leaves RgbColor null.
                    _rgbColor = ParseColor(fallback);
                }
                return;
            }
            if (str.Length == 0)
            {
                _paintType = SvgPaintType.Unknown;
            }
            else if (str == "none")
            {
                _paintType = SvgPaintType.None;
            }
            else if (str == "currentColor")
            {
                _paintType = SvgPaintType.CurrentColor;
            }
            else
            {
                _rgbColor = ParseColor(str);
                // Text that is neither a keyword nor a colour is treated as none.
                _paintType = _rgbColor != null ? SvgPaintType.RgbColor : SvgPaintType.None;
            }
        }

        private static RgbColor ParseColor(string str)
        {
            // Only FormatException becomes null; other exceptions reach the caller.
            try
            {
                return new RgbColor(str);
            }
            catch (FormatException)
            {
                return null;
            }
        }

        public SvgPaintType PaintType
        {
            get { return _paintType; }
        }

        public string Uri
        {
            get { return _uri; }
        }

        public RgbColor RgbColor
        {
            get { return _rgbColor; }
        }
    }
}
