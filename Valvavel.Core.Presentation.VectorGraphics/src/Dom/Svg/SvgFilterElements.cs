using System;
using System.Xml;

namespace Valvavel.Core.Presentation.VectorGraphics.Dom.Svg
{
    /// <summary>
    /// Base of the filter primitive (fe*) elements: the primitive's region and its in and result
    /// names. An unset region length is 0 (the primitive then uses the filter region).
    /// </summary>
    public class SVGFilterPrimitiveStandardAttributes : SvgStyleableElement
    {
        public SVGFilterPrimitiveStandardAttributes(string prefix, string localname, string ns, SvgDocument doc)
            : base(prefix, localname, ns, doc)
        {
        }

        /// <summary>
        /// An empty attribute counts as unset and becomes the length "0".
        /// </summary>
        protected ISvgAnimatedLength Length(string name, SvgLengthDirection direction)
        {
            string value = GetAttribute(name);
            return new SvgAnimatedLength(this, name, direction, string.IsNullOrEmpty(value) ? "0" : value);
        }

        /// <summary>
        /// No namespace is given, so the attribute is looked up by its qualified name.
        /// </summary>
        protected ISvgAnimatedString Str(string name)
        {
            return new SvgAnimatedString(this, name, null);
        }

        /// <summary>
        /// Each read builds a fresh wrapper from the current attribute.
        /// </summary>
        public ISvgAnimatedLength X { get { return Length("x", SvgLengthDirection.Horizontal); } }
        public ISvgAnimatedLength Y { get { return Length("y", SvgLengthDirection.Vertical); } }
        public ISvgAnimatedLength Width { get { return Length("width", SvgLengthDirection.Horizontal); } }
        public ISvgAnimatedLength Height { get { return Length("height", SvgLengthDirection.Vertical); } }
        public ISvgAnimatedString Result { get { return Str("result"); } }
        public ISvgAnimatedString In1 { get { return Str("in"); } }
    }
}

namespace Valvavel.Core.Presentation.VectorGraphics.Dom.Svg
{
    using System.Collections.Generic;
    using Valvavel.Core.Presentation.VectorGraphics.Dom.Css;

    /// <summary>
    /// Holds the value passed in, so later attribute changes do not reach an existing instance.
    /// AnimVal is BaseVal.
    /// </summary>
    public class SvgAnimatedNumber : ISvgAnimatedNumber
    {
        private readonly double _value;
        public SvgAnimatedNumber(double value) { _value = value; }
        public double BaseVal { get { return _value; } }
        public double AnimVal { get { return _value; } }
    }

    /// <summary>
    /// A fixed integer: like SvgAnimatedNumber, a snapshot taken when it is built.
    /// </summary>
    public class SvgAnimatedInteger
    {
        private readonly long _value;
        public SvgAnimatedInteger(long value) { _value = value; }
        public long BaseVal { get { return _value; } }
        public long AnimVal { get { return _value; } }
    }

    /// <summary>
    /// A fixed flag: a snapshot taken when it is built.
    /// </summary>
    public class SvgAnimatedBoolean
    {
        private readonly bool _value;
        public SvgAnimatedBoolean(bool value) { _value = value; }
        public bool BaseVal { get { return _value; } }
        public bool AnimVal { get { return _value; } }
    }

    /// <summary>An attribute's string with the value it has when the attribute is not set.</summary>
    public class SvgAnimatedStringWithDefault : ISvgAnimatedString
    {
        private readonly XmlElement _owner;
        private readonly string _name;
        private readonly string _default;

        public SvgAnimatedStringWithDefault(XmlElement owner, string name, string defaultValue)
        {
            _owner = owner;
            _name = name;
            _default = defaultValue;
        }

        public string BaseVal
        {
            // A present attribute wins even when it is empty or whitespace, giving an empty string
            // rather than the default; only a missing attribute falls back. Values are trimmed on
            // read but not on write.
            get { return _owner.HasAttribute(_name) ? _owner.GetAttribute(_name).Trim() : _default; }
            set { _owner.SetAttribute(_name, value); }
        }

        public string AnimVal { get { return BaseVal; } }
    }

    /// <summary>preserveAspectRatio: the alignment and meet or slice.</summary>
    public class SvgPreserveAspectRatio
    {
        /// <summary>
        /// These defaults (xMidYMid meet) stay when the value is null, empty or has no recognised
        /// token.
        /// </summary>
        private readonly SvgPreserveAspectRatioType _align = SvgPreserveAspectRatioType.XMidYMid;
        private readonly SvgMeetOrSlice _meetOrSlice = SvgMeetOrSlice.Meet;

        public SvgPreserveAspectRatio(string value)
        {
            // Splits on spaces and tabs only, so a newline stays inside a token.
            string[] parts = (value ?? string.Empty).Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string part in parts)
            {
                // Tokens are case-sensitive and read left to right, so a later token overrides an
                // earlier one of the same kind.
                if (part == "none") _align = SvgPreserveAspectRatioType.None;
                else if (part == "slice") _meetOrSlice = SvgMeetOrSlice.Slice;
                else if (part == "meet") _meetOrSlice = SvgMeetOrSlice.Meet;
                else if (part != "defer")
                {
                    SvgPreserveAspectRatioType align;
                    // The first character is replaced with "X" to match the enum names: "xMinYMax"
                    // becomes "XMinYMax". Any first character is replaced the same way.
                    // Enum.TryParse is case-sensitive here, and an unmatched token leaves the
                    // alignment as it was.
                    if (Enum.TryParse("X" + part.Substring(1), out align)) _align = align;
                }
            }
        }

        public SvgPreserveAspectRatioType Align { get { return _align; } }
        public SvgMeetOrSlice MeetOrSlice { get { return _meetOrSlice; } }
    }

    public class SvgAnimatedPreserveAspectRatio
    {
        private readonly SvgPreserveAspectRatio _value;
        public SvgAnimatedPreserveAspectRatio(string value) { _value = new SvgPreserveAspectRatio(value); }
        public SvgPreserveAspectRatio BaseVal { get { return _value; } }
        public SvgPreserveAspectRatio AnimVal { get { return _value; } }
    }

    /// <summary>A colour property (flood-color, lighting-color): its kind and RGB value.</summary>
    public class SvgColor
    {
        private readonly SvgColorType _colorType;
        private readonly RgbColor _rgbColor;

        public SvgColor(string value, RgbColor currentColor)
        {
            value = (value ?? string.Empty).Trim();
            // Matches the exact case only, so "currentcolor" is parsed as an ordinary colour.
            if (value == "currentColor")
            {
                _colorType = SvgColorType.CurrentColor;
                _rgbColor = currentColor;
            }
            else
            {
                _colorType = SvgColorType.RgbColor;
                // An empty or missing value gives black.
                _rgbColor = new RgbColor(value.Length == 0 ? "black" : value);
            }
        }

        public SvgColorType ColorType { get { return _colorType; } }
        public RgbColor RgbColor { get { return _rgbColor; } }
    }

    /// <summary>Reading helpers shared by the filter elements.</summary>
    public class SvgFilterElementBase : SVGFilterPrimitiveStandardAttributes
    {
        public SvgFilterElementBase(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) { }

        /// <summary>The index-th number of the attribute's list, or the default.</summary>
        internal static double Number(XmlElement element, string name, int index, double defaultValue)
        {
            // Example: with stdDeviation="3", index 0 and index 1 both give 3; with "3 5" they
            // give 3 and 5. An empty list gives the default. An index past the end gives the first
            // value, not the default.
            List<float> values = SvgNumber.ParseList(element.GetAttribute(name));
            if (values.Count == 0) return defaultValue;
            return index < values.Count ? values[index] : values[0];
        }

        internal ISvgAnimatedNumber Num(string name, double defaultValue, int index = 0)
        {
            return new SvgAnimatedNumber(Number(this, name, index, defaultValue));
        }

        internal ISvgAnimatedString Text(string name, string defaultValue)
        {
            return new SvgAnimatedStringWithDefault(this, name, defaultValue);
        }

        public ISvgAnimatedString In2 { get { return Text("in2", string.Empty); } }

        internal SvgColor Color(string property)
        {
            RgbColor current;
            // A "color" value that RgbColor rejects with FormatException falls back to black as
            // the current colour.
            try { current = new RgbColor(GetPropertyValue("color")); }
            catch (FormatException) { current = new RgbColor("black"); }
            // Reads through GetPropertyValue, unlike the attribute readers above.
            return new SvgColor(GetPropertyValue(property), current);
        }
    }

    public class SVGFEBlendElement : SvgFilterElementBase
    {
        public SVGFEBlendElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) { }
        public ISvgAnimatedString Mode { get { return Text("mode", "normal"); } }
    }

    public class SvgFEColorMatrixElement : SvgFilterElementBase
    {
        public SvgFEColorMatrixElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) { }
        public ISvgAnimatedString Type { get { return Text("type", "matrix"); } }
        public ISvgAnimatedNumberList Values { get { return new SvgAnimatedNumberList(GetAttribute("values")); } }
    }

    public class SvgFEComponentTransferElement : SvgFilterElementBase
    {
        public SvgFEComponentTransferElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) { }
    }

    /// <summary>feFuncR/G/B/A: one channel's transfer function.</summary>
    public class SvgComponentTransferFunctionElement : SvgFilterElementBase
    {
        public SvgComponentTransferFunctionElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) { }
        public ISvgAnimatedString Type { get { return Text("type", "identity"); } }
        public ISvgAnimatedNumberList TableValues { get { return new SvgAnimatedNumberList(GetAttribute("tableValues")); } }
        public ISvgAnimatedNumber Slope { get { return Num("slope", 1); } }
        public ISvgAnimatedNumber Intercept { get { return Num("intercept", 0); } }
        public ISvgAnimatedNumber Amplitude { get { return Num("amplitude", 1); } }
        public ISvgAnimatedNumber Exponent { get { return Num("exponent", 1); } }
        public ISvgAnimatedNumber Offset { get { return Num("offset", 0); } }
    }

    public class SvgFEFuncRElement : SvgComponentTransferFunctionElement
    {
        public SvgFEFuncRElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) { }
    }

    public class SvgFEFuncGElement : SvgComponentTransferFunctionElement
    {
        public SvgFEFuncGElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) { }
    }

    public class SvgFEFuncBElement : SvgComponentTransferFunctionElement
    {
        public SvgFEFuncBElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) { }
    }

    public class SvgFEFuncAElement : SvgComponentTransferFunctionElement
    {
        public SvgFEFuncAElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) { }
    }

    public class SvgFECompositeElement : SvgFilterElementBase
    {
        public SvgFECompositeElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) { }
        public ISvgAnimatedString Operator { get { return Text("operator", "over"); } }
        public ISvgAnimatedNumber K1 { get { return Num("k1", 0); } }
        public ISvgAnimatedNumber K2 { get { return Num("k2", 0); } }
        public ISvgAnimatedNumber K3 { get { return Num("k3", 0); } }
        public ISvgAnimatedNumber K4 { get { return Num("k4", 0); } }
    }

    public class SvgFEConvolveMatrixElement : SvgFilterElementBase
    {
        public SvgFEConvolveMatrixElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) { }

        /// <summary>
        /// order="3" gives a 3 by 3 kernel, order="3 5" gives 3 by 5, and unset gives 3. The cast
        /// truncates toward zero, so "3.7" gives 3.
        /// </summary>
        public SvgAnimatedInteger OrderX { get { return new SvgAnimatedInteger((long)Number(this, "order", 0, 3)); } }
        public SvgAnimatedInteger OrderY { get { return new SvgAnimatedInteger((long)Number(this, "order", 1, 3)); } }
        public ISvgAnimatedNumberList KernelMatrix { get { return new SvgAnimatedNumberList(GetAttribute("kernelMatrix")); } }

        /// <summary>The divisor; unset (or 0) it is the sum of the kernel, or 1 when that is 0.</summary>
        public ISvgAnimatedNumber Divisor
        {
            get
            {
                // An explicit 0 is treated as unset.
                double divisor = Number(this, "divisor", 0, 0);
                if (divisor == 0)
                {
                    // Example: the kernel "1 2 1 2 4 2 1 2 1" sums to 16. The kernel "-1 0 1" sums
                    // to 0, so the divisor becomes 1 and there is no division by zero.
                    foreach (float f in SvgNumber.ParseList(GetAttribute("kernelMatrix"))) divisor += f;
                    if (divisor == 0) divisor = 1;
                }
                return new SvgAnimatedNumber(divisor);
            }
        }

        public ISvgAnimatedNumber Bias { get { return Num("bias", 0); } }
        /// <summary>
        /// Defaults to the centre cell: order 3 gives 1 and order 4 gives 2. The default follows
        /// the order attribute because it reads OrderX and OrderY.
        /// </summary>
        public SvgAnimatedInteger TargetX { get { return new SvgAnimatedInteger((long)Number(this, "targetX", 0, Math.Floor(OrderX.AnimVal / 2.0))); } }
        public SvgAnimatedInteger TargetY { get { return new SvgAnimatedInteger((long)Number(this, "targetY", 0, Math.Floor(OrderY.AnimVal / 2.0))); } }

        /// <summary>edgeMode: 1 duplicate (the default), 2 wrap, 3 none.</summary>
        public SvgAnimatedEnumeration EdgeMode
        {
            get
            {
                string mode = GetAttribute("edgeMode");
                // Only the exact strings "wrap" and "none" change it; anything else, unset
                // included, means duplicate.
                return new SvgAnimatedEnumeration((ushort)(mode == "wrap" ? 2 : mode == "none" ? 3 : 1));
            }
        }

        /// <summary>
        /// Only lowercase "true" counts.
        /// </summary>
        public SvgAnimatedBoolean PreserveAlpha { get { return new SvgAnimatedBoolean(GetAttribute("preserveAlpha") == "true"); } }
    }

    public class SvgFEDiffuseLightingElement : SvgFilterElementBase
    {
        public SvgFEDiffuseLightingElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) { }
        public ISvgAnimatedNumber SurfaceScale { get { return Num("surfaceScale", 1); } }
        public ISvgAnimatedNumber DiffuseConstant { get { return Num("diffuseConstant", 1); } }
        /// <summary>
        /// One kernelUnitLength value serves both axes; unset, both are 1.
        /// </summary>
        public ISvgAnimatedNumber KernelUnitLengthX { get { return Num("kernelUnitLength", 1, 0); } }
        public ISvgAnimatedNumber KernelUnitLengthY { get { return Num("kernelUnitLength", 1, 1); } }
        public SvgColor LightingColor { get { return Color("lighting-color"); } }
    }

    public class SvgFESpecularLightingElement : SvgFilterElementBase
    {
        public SvgFESpecularLightingElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) { }
        public ISvgAnimatedNumber SurfaceScale { get { return Num("surfaceScale", 1); } }
        public ISvgAnimatedNumber SpecularConstant { get { return Num("specularConstant", 1); } }
        public ISvgAnimatedNumber SpecularExponent { get { return Num("specularExponent", 1); } }
        public ISvgAnimatedNumber KernelUnitLengthX { get { return Num("kernelUnitLength", 1, 0); } }
        public ISvgAnimatedNumber KernelUnitLengthY { get { return Num("kernelUnitLength", 1, 1); } }
        public SvgColor LightingColor { get { return Color("lighting-color"); } }
    }

    public class SvgFEDistantLightElement : SvgFilterElementBase
    {
        public SvgFEDistantLightElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) { }
        public ISvgAnimatedNumber Azimuth { get { return Num("azimuth", 0); } }
        public ISvgAnimatedNumber Elevation { get { return Num("elevation", 0); } }
    }

    public class SvgFEPointLightElement : SvgFilterElementBase
    {
        public SvgFEPointLightElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) { }
        /// <summary>
        /// The new keyword hides the base lengths: light sources read plain numbers with default 0.
        /// Through an SVGFilterPrimitiveStandardAttributes reference, X and Y are still the length
        /// versions.
        /// </summary>
        public new ISvgAnimatedNumber X { get { return Num("x", 0); } }
        public new ISvgAnimatedNumber Y { get { return Num("y", 0); } }
        public ISvgAnimatedNumber Z { get { return Num("z", 0); } }
    }

    public class SvgFESpotLightElement : SvgFilterElementBase
    {
        public SvgFESpotLightElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) { }
        public new ISvgAnimatedNumber X { get { return Num("x", 0); } }
        public new ISvgAnimatedNumber Y { get { return Num("y", 0); } }
        public ISvgAnimatedNumber Z { get { return Num("z", 0); } }
        public ISvgAnimatedNumber PointsAtX { get { return Num("pointsAtX", 0); } }
        public ISvgAnimatedNumber PointsAtY { get { return Num("pointsAtY", 0); } }
        public ISvgAnimatedNumber PointsAtZ { get { return Num("pointsAtZ", 0); } }
        public ISvgAnimatedNumber SpecularExponent { get { return Num("specularExponent", 1); } }
        /// <summary>limitingConeAngle; unset it is -1, which means no cone.</summary>
        public ISvgAnimatedNumber LimitingConeAngle { get { return Num("limitingConeAngle", -1); } }
    }

    public class SvgFEDisplacementMapElement : SvgFilterElementBase
    {
        public SvgFEDisplacementMapElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) { }
        public ISvgAnimatedNumber Scale { get { return Num("scale", 0); } }
        public ISvgAnimatedString XChannelSelector { get { return Text("xChannelSelector", "A"); } }
        public ISvgAnimatedString YChannelSelector { get { return Text("yChannelSelector", "A"); } }
    }

    public class SvgFEFloodElement : SvgFilterElementBase
    {
        public SvgFEFloodElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) { }
        public SvgColor FloodColor { get { return Color("flood-color"); } }
        public ISvgAnimatedNumber FloodOpacity
        {
            get
            {
                string value = GetPropertyValue("flood-opacity");
                // Unset or empty means fully opaque.
                return new SvgAnimatedNumber(string.IsNullOrEmpty(value) ? 1 : SvgNumber.ParseToDouble(value));
            }
        }
    }

    public class SvgFEGaussianBlurElement : SvgFilterElementBase
    {
        public SvgFEGaussianBlurElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) { }
        /// <summary>
        /// One stdDeviation value blurs both axes alike; unset, both are 0.
        /// </summary>
        public ISvgAnimatedNumber StdDeviationX { get { return Num("stdDeviation", 0, 0); } }
        public ISvgAnimatedNumber StdDeviationY { get { return Num("stdDeviation", 0, 1); } }
    }

    public class SVGFEImageElement : SvgFilterElementBase, ISvgURIReference
    {
        private readonly SvgImageSource _source;

        public SVGFEImageElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc)
        {
            _source = new SvgImageSource(this);
        }

        public ISvgAnimatedString Href { get { return new SvgAnimatedString(this, "href", SvgDocument.XLinkNamespace); } }
        public SvgAnimatedPreserveAspectRatio PreserveAspectRatio { get { return new SvgAnimatedPreserveAspectRatio(GetAttribute("preserveAspectRatio")); } }
        /// <summary>
        /// True for a same-document reference, an href starting with "#".
        /// </summary>
        public bool IsInternalImage() { return Href.AnimVal.StartsWith("#"); }
        public bool IsSvgImage { get { return _source.IsSvgImage; } }
        public SvgWindow SvgWindow { get { return _source.SvgWindow; } }
        public System.Drawing.Bitmap Bitmap { get { return _source.Bitmap; } }
    }

    public class SvgFEMergeElement : SvgFilterElementBase
    {
        public SvgFEMergeElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) { }
    }

    public class SvgFEMergeNodeElement : SvgFilterElementBase
    {
        public SvgFEMergeNodeElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) { }
    }

    public class SvgFEMorphologyElement : SvgFilterElementBase
    {
        public SvgFEMorphologyElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) { }
        public ISvgAnimatedString Operator { get { return Text("operator", "erode"); } }
        /// <summary>
        /// Radius and RadiusX both read the first value.
        /// </summary>
        public ISvgAnimatedNumber Radius { get { return Num("radius", 0, 0); } }
        public ISvgAnimatedNumber RadiusX { get { return Num("radius", 0, 0); } }
        public ISvgAnimatedNumber RadiusY { get { return Num("radius", 0, 1); } }
    }

    public class SvgFEOffsetElement : SvgFilterElementBase
    {
        public SvgFEOffsetElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) { }
        public ISvgAnimatedNumber Dx { get { return Num("dx", 0); } }
        public ISvgAnimatedNumber Dy { get { return Num("dy", 0); } }
    }

    public class SvgFETileElement : SvgFilterElementBase
    {
        public SvgFETileElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) { }
    }

    public class SvgFETurbulenceElement : SvgFilterElementBase
    {
        public SvgFETurbulenceElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) { }
        /// <summary>
        /// One baseFrequency value serves both axes.
        /// </summary>
        public ISvgAnimatedNumber BaseFrequencyX { get { return Num("baseFrequency", 0, 0); } }
        public ISvgAnimatedNumber BaseFrequencyY { get { return Num("baseFrequency", 0, 1); } }
        /// <summary>
        /// Unset gives 1; fractional values are truncated.
        /// </summary>
        public SvgAnimatedInteger NumOctaves { get { return new SvgAnimatedInteger((long)Number(this, "numOctaves", 0, 1)); } }
        public ISvgAnimatedNumber Seed { get { return Num("seed", 0); } }
        public ISvgAnimatedString StitchTiles { get { return Text("stitchTiles", "noStitch"); } }
        public ISvgAnimatedString Type { get { return Text("type", "turbulence"); } }
    }
}
