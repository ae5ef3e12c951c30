using System;
using System.Drawing;
using System.Globalization;

namespace Valvavel.Core.Presentation.VectorGraphics.Dom.Css
{
    /// <summary>
    /// A CSS colour value: #rgb, #rrggbb, rgb(r,g,b) with numbers or percentages, or a colour
    /// keyword.
    /// </summary>
    [Serializable]
    public class RgbColor
    {
        private Color _color;

        public RgbColor(Color color)
        {
            _color = color;
        }

        public RgbColor(string str)
        {
            _color = Parse(str);
        }

        public Color GdiColor
        {
            get { return _color; }
        }

        public CssPrimitiveValue Red
        {
            get { return new CssPrimitiveValue(_color.R); }
        }

        public CssPrimitiveValue Green
        {
            get { return new CssPrimitiveValue(_color.G); }
        }

        public CssPrimitiveValue Blue
        {
            get { return new CssPrimitiveValue(_color.B); }
        }

        public static Color Parse(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                // Null or empty text gives black rather than an error.
                return Color.Black;
            }
            str = str.Trim();
            if (str.StartsWith("#"))
            {
                string hex = str.Substring(1);
                if (hex.Length == 3)
                {
                    // #rgb doubles each digit: "#f80" becomes "ff8800".
                    hex = new string(new char[] { hex[0], hex[0], hex[1], hex[1], hex[2], hex[2] });
                }
                // Only the first six hex digits are read. Four or five digits make Substring
                // throw.
                int rgb = int.Parse(hex.Substring(0, 6), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                // For "ff8800" this gives R 255, G 136, B 0.
                return Color.FromArgb((rgb >> 16) & 0xFF, (rgb >> 8) & 0xFF, rgb & 0xFF);
            }
            if (str.StartsWith("rgb(", StringComparison.OrdinalIgnoreCase) && str.EndsWith(")"))
            {
                // This strips "rgb(" and ")". Anything other than three comma-separated parts
                // falls through to the name lookup.
                string[] parts = str.Substring(4, str.Length - 5).Split(',');
                if (parts.Length == 3)
                {
                    return Color.FromArgb(ParseComponent(parts[0]), ParseComponent(parts[1]), ParseComponent(parts[2]));
                }
            }
            // Color.FromName does not throw. An unknown name gives IsKnownColor false with all of
            // A, R, G and B at 0, so it fails the test below.
            Color named = Color.FromName(str);
            if (named.IsKnownColor || named.A != 0 || string.Equals(str, "transparent", StringComparison.OrdinalIgnoreCase))
            {
                // The colour is rebuilt from ARGB so it carries no name and compares by value with
                // parsed hex colours.
                return Color.FromArgb(named.A, named.R, named.G, named.B);
            }
            throw new FormatException("Invalid colour: " + str);
        }

        private static int ParseComponent(string part)
        {
            part = part.Trim();
            double value;
            if (part.EndsWith("%"))
            {
                // Percentages are of 255: "50%" is 127.5, which rounds to 128.
                value = double.Parse(part.Substring(0, part.Length - 1), NumberStyles.Float, CultureInfo.InvariantCulture) * 255.0 / 100.0;
            }
            else
            {
                value = double.Parse(part, NumberStyles.Float, CultureInfo.InvariantCulture);
            }
            // The value is clamped to 0..255 before rounding, so "300" gives 255 and "-5" gives 0.
            return (int)Math.Round(Math.Max(0, Math.Min(255, value)));
        }
    }
}

namespace Valvavel.Core.Presentation.VectorGraphics.Dom.Css
{
    public enum CssPrimitiveType { Unknown = 0, Number = 1, Percentage = 2 }

    /// <summary>A numeric CSS value (a colour component 0..255).</summary>
    public class CssPrimitiveValue
    {
        private readonly float _value;

        public CssPrimitiveValue(float value)
        {
            _value = value;
        }

        /// <summary>The value as a number, or in percent of 255.</summary>
        public float GetFloatValue(CssPrimitiveType unitType)
        {
            // Percentage is relative to 255: a component of 51 gives 20.
            return unitType == CssPrimitiveType.Percentage ? _value * 100f / 255f : _value;
        }
    }
}
