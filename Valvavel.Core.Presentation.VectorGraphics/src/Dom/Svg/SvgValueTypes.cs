using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml;

namespace Valvavel.Core.Presentation.VectorGraphics.Dom.Svg
{
    public enum SvgLengthDirection { Horizontal, Vertical, Viewport }
    public enum SvgUnitType { Unknown = 0, UserSpaceOnUse = 1, ObjectBoundingBox = 2 }
    public enum SvgSpreadMethod { Unknown = 0, Pad = 1, Reflect = 2, Repeat = 3 }
    public enum SvgExceptionType { SvgWrongTypeErr, SvgInvalidValueErr, SvgMatrixNotInvertable }

    public class SvgException : Exception
    {
        private readonly SvgExceptionType _type;

        public SvgException(SvgExceptionType type, string message) : base(message)
        {
            _type = type;
        }

        public SvgExceptionType Type
        {
            get { return _type; }
        }
    }

    /// <summary>One gradient stop: offset 0..1, colour and opacity.</summary>
    [Serializable]
    public class SvgStop
    {
        private float _offset;
        private Color _color;
        private float _opacity;

        public SvgStop(float offset, Color color, float opacity)
        {
            _offset = offset;
            _color = color;
            _opacity = opacity;
        }

        public float Offset { get { return _offset; } set { _offset = value; } }
        public Color Color { get { return _color; } set { _color = value; } }
        public float Opacity { get { return _opacity; } set { _opacity = value; } }
    }

    /// <summary>Number parsing with the invariant culture.</summary>
    public class SvgNumber
    {
        internal static readonly NumberFormatInfo Format = CultureInfo.InvariantCulture.NumberFormat;
        private float _value;

        public SvgNumber(float value)
        {
            _value = value;
        }

        public SvgNumber(string value)
        {
            _value = ParseToFloat(value);
        }

        public float Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public static float ParseToFloat(string str)
        {
            return (float)ParseToDouble(str);
        }

        public static double ParseToDouble(string str)
        {
            str = str.Trim();
            if (str.EndsWith("%"))
            {
                // "50%" gives 0.5. The invariant culture means "1,5" is never read as one and a
                // half, and malformed text throws FormatException.
                return double.Parse(str.Substring(0, str.Length - 1), NumberStyles.Float, Format) / 100.0;
            }
            return double.Parse(str, NumberStyles.Float, Format);
        }

        /// <summary>
        /// The direction halfway between two directions (degrees), on the side of the smaller
        /// turn: 350 and 10 give 0, 0 and 90 give 45.
        /// </summary>
        public static float CalcAngleBisection(float a1, float a2)
        {
            float diff = a2 - a1;
            while (diff > 180) diff -= 360;
            while (diff < -180) diff += 360;
            float result = a1 + diff / 2;
            while (result < 0) result += 360;
            while (result >= 360) result -= 360;
            return result;
        }

        /// <summary>Splits a list of numbers separated by white space and/or commas.</summary>
        internal static List<float> ParseList(string str)
        {
            List<float> values = new List<float>();
            if (string.IsNullOrEmpty(str))
            {
                return values;
            }
            // Numbers may run together: "1-2" gives 1 and −2, and "1.5.5" gives 1.5 and 0.5. Text
            // that is not a number is skipped, not rejected.
            foreach (Match m in NumberRegex.Matches(str))
            {
                values.Add(float.Parse(m.Value, NumberStyles.Float, Format));
            }
            return values;
        }

        internal static readonly Regex NumberRegex =
            new Regex(@"[-+]?(\d+\.?\d*|\.\d+)([eE][-+]?\d+)?", RegexOptions.Compiled);
    }

    public class SvgNumberList
    {
        private readonly List<SvgNumber> _items = new List<SvgNumber>();

        public SvgNumberList()
        {
        }

        public SvgNumberList(string listString)
        {
            foreach (float f in SvgNumber.ParseList(listString))
            {
                _items.Add(new SvgNumber(f));
            }
        }

        public uint NumberOfItems
        {
            get { return (uint)_items.Count; }
        }

        public SvgNumber GetItem(uint index)
        {
            // An index past the end throws ArgumentOutOfRangeException. An index above
            // int.MaxValue casts to a negative number and throws the same.
            return _items[(int)index];
        }

        public void Clear()
        {
            _items.Clear();
        }

        public SvgNumber AppendItem(SvgNumber item)
        {
            _items.Add(item);
            return item;
        }
    }

    public interface ISvgAnimatedNumber
    {
        double BaseVal { get; }
        double AnimVal { get; }
    }

    public interface ISvgAnimatedNumberList
    {
        SvgNumberList BaseVal { get; }
        SvgNumberList AnimVal { get; }
    }

    public class SvgAnimatedNumberList : ISvgAnimatedNumberList
    {
        private readonly SvgNumberList _list;

        public SvgAnimatedNumberList(string str)
        {
            _list = new SvgNumberList(str);
        }

        /// <summary>
        /// Both return the same list, so a change through one shows in the other.
        /// </summary>
        public SvgNumberList BaseVal { get { return _list; } }
        public SvgNumberList AnimVal { get { return _list; } }
    }

    /// <summary>
    /// A length with its unit, turned into user units (pixels at 96 dpi). Percentages refer to
    /// the nearest viewport (the svg element's width, height, or their diagonal), em and ex to
    /// the element's font size.
    /// </summary>
    public class SvgLength
    {
        /// <summary>
        /// Units are lowercase only. A number with no unit is in user units. White space may
        /// surround the length but, in a list, not sit between number and unit.
        /// </summary>
        private static readonly Regex _lengthRegex =
            new Regex(@"^\s*([-+]?(\d+\.?\d*|\.\d+)([eE][-+]?\d+)?)\s*(px|pt|pc|cm|mm|in|em|ex|%)?\s*$", RegexOptions.Compiled);

        private readonly SvgElement _ownerElement;
        private readonly string _propertyName;
        private readonly SvgLengthDirection _direction;
        private double _valueInSpecifiedUnits;
        private string _unit = string.Empty;

        public SvgLength(SvgElement ownerElement, string propertyName, SvgLengthDirection direction, string value)
        {
            _ownerElement = ownerElement;
            _propertyName = propertyName;
            _direction = direction;
            ValueAsString = value;
        }

        public string ValueAsString
        {
            get { return _valueInSpecifiedUnits.ToString(SvgNumber.Format) + _unit; }
            set
            {
                Match m = _lengthRegex.Match(value ?? string.Empty);
                if (!m.Success)
                {
                    throw new SvgException(SvgExceptionType.SvgInvalidValueErr, "Invalid length: " + value);
                }
                // The fields change only after the pattern matches, so a failed assignment keeps
                // the previous value. null is treated as empty and throws.
                _valueInSpecifiedUnits = double.Parse(m.Groups[1].Value, NumberStyles.Float, SvgNumber.Format);
                _unit = m.Groups[4].Value;
            }
        }

        public double ValueInSpecifiedUnits
        {
            get { return _valueInSpecifiedUnits; }
        }

        public double Value
        {
            get
            {
                switch (_unit)
                {
                    // 12pt → 16, 1pc (12pt) → 16, 2.54cm → 96, 1in → 96.
                    case "pt": return _valueInSpecifiedUnits * 96.0 / 72.0;
                    case "pc": return _valueInSpecifiedUnits * 16.0;
                    case "cm": return _valueInSpecifiedUnits * 96.0 / 2.54;
                    case "mm": return _valueInSpecifiedUnits * 96.0 / 25.4;
                    case "in": return _valueInSpecifiedUnits * 96.0;
                    case "em": return _valueInSpecifiedUnits * FontSize;
                    // An ex is taken as half an em: 10ex at a 12 font size gives 60.
                    case "ex": return _valueInSpecifiedUnits * FontSize / 2.0;
                    case "%": return _valueInSpecifiedUnits * ViewportSize / 100.0;
                    default: return _valueInSpecifiedUnits;
                }
            }
        }

        private double FontSize
        {
            get
            {
                SvgStyleableElement styleable = _ownerElement as SvgStyleableElement;
                // font-size is never resolved against the font size itself, and this guard ends
                // the recursion. So "2em" as a font-size gives 24, from the fallback of 12,
                // whatever the parent has.
                if (styleable != null && _propertyName != "font-size")
                {
                    string fontSize = styleable.GetPropertyValue("font-size");
                    try
                    {
                        // A keyword such as "medium" fails the length pattern, so the SvgException
                        // is caught and 12 is used.
                        return new SvgLength(_ownerElement.ParentNode as SvgElement, "font-size", SvgLengthDirection.Vertical, fontSize).Value;
                    }
                    catch (SvgException)
                    {
                    }
                }
                return 12.0;
            }
        }

        /// <summary>Width, height or normalised diagonal of the nearest svg viewport.</summary>
        private double ViewportSize
        {
            get
            {
                // The search starts at the parent, so a nested svg's percentage size refers to the
                // enclosing svg. Only the outermost svg, whose parent is the document, measures
                // against itself.
                XmlNode node = _ownerElement == null ? null : _ownerElement.ParentNode;
                if (_ownerElement is SvgSvgElement && _ownerElement.ParentNode is XmlDocument)
                {
                    node = _ownerElement;
                }
                while (node != null && !(node is SvgSvgElement))
                {
                    node = node.ParentNode;
                }
                double width = 100, height = 100;
                SvgSvgElement svg = node as SvgSvgElement;
                if (svg != null)
                {
                    SvgRect viewBox = svg.HasAttribute("viewBox") ? new SvgRect(svg.GetAttribute("viewBox")) : null;
                    // A viewBox wins over width and height.
                    width = viewBox != null ? viewBox.Width : ParseSize(svg, "width");
                    height = viewBox != null ? viewBox.Height : ParseSize(svg, "height");
                }
                switch (_direction)
                {
                    case SvgLengthDirection.Horizontal: return width;
                    case SvgLengthDirection.Vertical: return height;
                    // 300×400 gives 500 / 1.414 ≈ 353.6, and 100×100 gives 100.
                    default: return Math.Sqrt(width * width + height * height) / Math.Sqrt(2);
                }
            }
        }

        private double ParseSize(SvgSvgElement svg, string name)
        {
            string value = svg.GetAttribute(name);
            // When the svg being measured is the owner, its own size counts as 100. Without this
            // it would be measured through itself without end. A percentage or a missing size also
            // gives 100.
            if (string.IsNullOrEmpty(value) || value.Trim().EndsWith("%") || svg == _ownerElement)
            {
                return 100;
            }
            return new SvgLength(svg, name, SvgLengthDirection.Viewport, value).Value;
        }
    }

    public interface ISvgAnimatedLength
    {
        SvgLength BaseVal { get; }
        SvgLength AnimVal { get; }
    }

    public class SvgAnimatedLength : ISvgAnimatedLength
    {
        private readonly SvgLength _length;

        public SvgAnimatedLength(SvgElement ownerElement, string propertyName, SvgLengthDirection direction, string value)
        {
            _length = new SvgLength(ownerElement, propertyName, direction, value);
        }

        /// <summary>
        /// Both return the same length object.
        /// </summary>
        public SvgLength BaseVal { get { return _length; } }
        public SvgLength AnimVal { get { return _length; } }
    }

    public class SvgLengthList
    {
        private readonly List<SvgLength> _items = new List<SvgLength>();

        public SvgLengthList(string propertyName, string listString, SvgElement ownerElement, SvgLengthDirection direction)
        {
            if (string.IsNullOrEmpty(listString))
            {
                return;
            }
            // A unit split from its number, as in "1 px", yields the item "px", which throws
            // SvgException and fails the whole list.
            foreach (string item in listString.Split(new char[] { ' ', ',', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                _items.Add(new SvgLength(ownerElement, propertyName, direction, item));
            }
        }

        public uint NumberOfItems
        {
            get { return (uint)_items.Count; }
        }

        public SvgLength GetItem(uint index)
        {
            return _items[(int)index];
        }
    }

    public interface ISvgAnimatedLengthList
    {
        SvgLengthList BaseVal { get; }
        SvgLengthList AnimVal { get; }
    }

    public class SvgAnimatedLengthList : ISvgAnimatedLengthList
    {
        private readonly SvgLengthList _list;

        public SvgAnimatedLengthList(string propertyName, string listString, SvgElement ownerElement, SvgLengthDirection direction)
        {
            _list = new SvgLengthList(propertyName, listString, ownerElement, direction);
        }

        public SvgLengthList BaseVal { get { return _list; } }
        public SvgLengthList AnimVal { get { return _list; } }
    }

    public interface ISvgAngle
    {
        double Value { get; }
        double ValueInSpecifiedUnits { get; }
        string ValueAsString { get; }
    }

    /// <summary>An angle in deg (default), rad or grad; Value is in degrees.</summary>
    [Serializable]
    public class SvgAngle : ISvgAngle
    {
        private double _valueInSpecifiedUnits;
        private string _unit = string.Empty;
        private bool _readOnly;

        public SvgAngle(double value, bool readOnly)
        {
            // A value given as a number is in degrees.
            _valueInSpecifiedUnits = value;
            _readOnly = readOnly;
        }

        public SvgAngle(string value, string defaultValue, bool readOnly)
        {
            _readOnly = readOnly;
            // An unparsable value falls back to the default. If that fails too, the angle is 0 in
            // degrees.
            if (!TryParse(value) && !TryParse(defaultValue))
            {
                _valueInSpecifiedUnits = 0;
            }
        }

        private bool TryParse(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }
            value = value.Trim();
            string unit = string.Empty;
            // "grad" must be tested before "rad", because "100grad" also ends in "rad" and would
            // leave "100g", which does not parse. Suffixes are case-sensitive.
            foreach (string u in new string[] { "deg", "grad", "rad" })
            {
                if (value.EndsWith(u))
                {
                    unit = u;
                    value = value.Substring(0, value.Length - u.Length);
                    break;
                }
            }
            double d;
            if (!double.TryParse(value, NumberStyles.Float, SvgNumber.Format, out d))
            {
                return false;
            }
            _valueInSpecifiedUnits = d;
            _unit = unit;
            return true;
        }

        public double ValueInSpecifiedUnits
        {
            get { return _valueInSpecifiedUnits; }
        }

        public string ValueAsString
        {
            get { return _valueInSpecifiedUnits.ToString(SvgNumber.Format) + _unit; }
        }

        public double Value
        {
            get
            {
                switch (_unit)
                {
                    case "rad": return _valueInSpecifiedUnits * 180.0 / Math.PI;
                    // 100grad is 90°, and π rad is 180°.
                    case "grad": return _valueInSpecifiedUnits * 0.9;
                    default: return _valueInSpecifiedUnits;
                }
            }
        }
    }

    /// <summary>x, y, width and height of a viewBox ("x y w h", commas allowed).</summary>
    public class SvgRect
    {
        private float _x, _y, _width, _height;

        public SvgRect(string str)
        {
            List<float> values = SvgNumber.ParseList(str);
            // Null, empty or any count other than four throws SvgException.
            if (values.Count != 4)
            {
                throw new SvgException(SvgExceptionType.SvgInvalidValueErr, "Invalid rectangle: " + str);
            }
            _x = values[0]; _y = values[1]; _width = values[2]; _height = values[3];
        }

        public float X { get { return _x; } set { _x = value; } }
        public float Y { get { return _y; } set { _y = value; } }
        public float Width { get { return _width; } set { _width = value; } }
        public float Height { get { return _height; } set { _height = value; } }

        public RectangleF ToRectangleF()
        {
            return new RectangleF(_x, _y, _width, _height);
        }
    }

    /// <summary>An affine matrix [a c e; b d f; 0 0 1].</summary>
    [Serializable]
    public class SvgMatrix
    {
        private float _a, _b, _c, _d, _e, _f;

        public SvgMatrix() : this(1, 0, 0, 1, 0, 0)
        {
        }

        public SvgMatrix(float a, float b, float c, float d, float e, float f)
        {
            _a = a; _b = b; _c = c; _d = d; _e = e; _f = f;
        }

        public float A { get { return _a; } }
        public float B { get { return _b; } }
        public float C { get { return _c; } }
        public float D { get { return _d; } }
        public float E { get { return _e; } }
        public float F { get { return _f; } }

        /// <summary>this × second: second is applied first to a point.</summary>
        public SvgMatrix Multiply(SvgMatrix m)
        {
            return new SvgMatrix(
                _a * m._a + _c * m._b,
                _b * m._a + _d * m._b,
                _a * m._c + _c * m._d,
                _b * m._c + _d * m._d,
                _a * m._e + _c * m._f + _e,
                _b * m._e + _d * m._f + _f);
        }

        public Matrix ToMatrix()
        {
            // System.Drawing takes the elements in the same order (m11, m12, m21, m22, dx, dy), so
            // no reordering is needed.
            return new Matrix(_a, _b, _c, _d, _e, _f);
        }
    }

    public interface ISvgTransformList
    {
        uint NumberOfItems { get; }
        SvgMatrix TotalMatrix { get; }
    }

    /// <summary>
    /// A transform attribute: matrix, translate, scale, rotate, skewX and skewY, in order; the
    /// total matrix applies the last one first.
    /// </summary>
    public class SvgTransformList : ISvgTransformList
    {
        /// <summary>
        /// Names are case-sensitive. Unknown names and text between calls are skipped silently.
        /// </summary>
        private static readonly Regex _transformRegex =
            new Regex(@"(matrix|translate|scale|rotate|skewX|skewY)\s*\(([^)]*)\)", RegexOptions.Compiled);

        private readonly List<SvgMatrix> _items = new List<SvgMatrix>();

        public SvgTransformList(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return;
            }
            foreach (Match m in _transformRegex.Matches(str))
            {
                List<float> v = SvgNumber.ParseList(m.Groups[2].Value);
                _items.Add(CreateMatrix(m.Groups[1].Value, v));
            }
        }

        private static SvgMatrix CreateMatrix(string type, List<float> v)
        {
            switch (type)
            {
                case "matrix":
                    // Values beyond the sixth are ignored.
                    if (v.Count < 6) throw new SvgException(SvgExceptionType.SvgInvalidValueErr, "matrix needs six values");
                    return new SvgMatrix(v[0], v[1], v[2], v[3], v[4], v[5]);
                case "translate":
                    // translate(tx) leaves ty at 0, and scale(s) below scales both axes by s.
                    return new SvgMatrix(1, 0, 0, 1, v.Count > 0 ? v[0] : 0, v.Count > 1 ? v[1] : 0);
                case "scale":
                    {
                        float sx = v.Count > 0 ? v[0] : 1;
                        float sy = v.Count > 1 ? v[1] : sx;
                        return new SvgMatrix(sx, 0, 0, sy, 0, 0);
                    }
                case "rotate":
                    {
                        // Angles are in degrees, and a positive angle turns +x toward +y.
                        double angle = (v.Count > 0 ? v[0] : 0) * Math.PI / 180.0;
                        float cos = (float)Math.Cos(angle), sin = (float)Math.Sin(angle);
                        SvgMatrix rotation = new SvgMatrix(cos, sin, -sin, cos, 0, 0);
                        if (v.Count >= 3)
                        {
                            SvgMatrix to = new SvgMatrix(1, 0, 0, 1, v[1], v[2]);
                            SvgMatrix back = new SvgMatrix(1, 0, 0, 1, -v[1], -v[2]);
                            // The centre is moved to the origin, the turn is made, and the centre
                            // is moved back: rotate(90, 10, 0) maps (20, 0) to (10, 10). With only
                            // two values the centre is ignored.
                            return to.Multiply(rotation).Multiply(back);
                        }
                        return rotation;
                    }
                case "skewX":
                    return new SvgMatrix(1, 0, (float)Math.Tan((v.Count > 0 ? v[0] : 0) * Math.PI / 180.0), 1, 0, 0);
                // Only skewY reaches here, because the pattern admits no other name.
                default:
                    return new SvgMatrix(1, (float)Math.Tan((v.Count > 0 ? v[0] : 0) * Math.PI / 180.0), 0, 1, 0, 0);
            }
        }

        public uint NumberOfItems
        {
            get { return (uint)_items.Count; }
        }

        public SvgMatrix TotalMatrix
        {
            get
            {
                // Folding left to right makes the first-listed transform the outermost:
                // "translate(10) scale(2)" maps (1, 0) to (12, 0). The result is rebuilt on every
                // call, and no transforms gives the identity.
                SvgMatrix total = new SvgMatrix();
                foreach (SvgMatrix m in _items)
                {
                    total = total.Multiply(m);
                }
                return total;
            }
        }
    }

    public interface ISvgAnimatedTransformList
    {
        ISvgTransformList BaseVal { get; }
        ISvgTransformList AnimVal { get; }
    }

    [Serializable]
    public class SvgAnimatedTransformList : ISvgAnimatedTransformList
    {
        private readonly string _transformText;
        [NonSerialized]
        private SvgTransformList _list;

        public SvgAnimatedTransformList(string str)
        {
            _transformText = str ?? string.Empty;
        }

        private SvgTransformList List
        {
            get
            {
                // Parsing waits for the first access, so a matrix() with too few values throws
                // here rather than in the constructor. The list is not serialized, and after
                // deserialization it is rebuilt from the text.
                if (_list == null)
                {
                    _list = new SvgTransformList(_transformText);
                }
                return _list;
            }
        }

        public ISvgTransformList BaseVal { get { return List; } }
        public ISvgTransformList AnimVal { get { return List; } }
    }

    public interface ISvgPoint
    {
        float X { get; }
        float Y { get; }
    }

    [Serializable]
    public class SvgPoint : ISvgPoint
    {
        private float _x, _y;

        public SvgPoint(float x, float y)
        {
            _x = x;
            _y = y;
        }

        public float X { get { return _x; } }
        public float Y { get { return _y; } }
    }

    public interface ISvgPointList
    {
        uint NumberOfItems { get; }
        ISvgPoint GetItem(uint index);
    }

    /// <summary>The points attribute of polyline and polygon; an odd last coordinate is dropped.</summary>
    [Serializable]
    public class SvgPointList : ISvgPointList
    {
        private readonly List<SvgPoint> _items = new List<SvgPoint>();

        public SvgPointList(string points)
        {
            List<float> values = SvgNumber.ParseList(points);
            // Values pair in order, so "1,2 3" gives the single point (1, 2).
            for (int i = 0; i + 1 < values.Count; i += 2)
            {
                _items.Add(new SvgPoint(values[i], values[i + 1]));
            }
        }

        public uint NumberOfItems
        {
            get { return (uint)_items.Count; }
        }

        public ISvgPoint GetItem(uint index)
        {
            return _items[(int)index];
        }
    }
}
