namespace Valvavel.Core.Presentation.VectorGraphics.Dom.Svg
{
    /// <summary>
    /// Unknown is 0 in each of these enums, so a default value reads as Unknown.
    /// </summary>
    public enum SvgFilterBlendMode { Unknown = 0, Normal = 1, Multiply = 2, Screen = 3, Darken = 4, Lighten = 5 }
    public enum SvgFilterColorMatrix { Unknown = 0, Matrix = 1, Saturate = 2, Huerotate = 3, LuminanceToAlpha = 4 }
    public enum SvgFilterCompositeOperator { Unknown = 0, Over = 1, In = 2, Out = 3, Atop = 4, Xor = 5, Arithmetic = 6 }
    public enum SvgFilterChannelSelector { Unknown = 0, R = 1, G = 2, B = 3, A = 4 }
    public enum SvgMorphologyOperator { Unknown = 0, Erode = 1, Dilate = 2 }
    public enum SvgFilterStitchOption { Unknown = 0, Stitch = 1, NoStitch = 2 }
    public enum SvgFilterTurbulenceType { Unknown = 0, FractalNoise = 1, Turbulence = 2 }
    public enum SvgColorType { Unknown = 0, RgbColor = 1, RgbColorIccColor = 2, CurrentColor = 3 }
    /// <summary>
    /// Each member name is "X" plus the attribute keyword without its first letter.
    /// SvgPreserveAspectRatio parses tokens into these members by name, so renaming one breaks
    /// parsing.
    /// </summary>
    public enum SvgPreserveAspectRatioType { Unknown = 0, None = 1, XMinYMin = 2, XMidYMin = 3, XMaxYMin = 4, XMinYMid = 5, XMidYMid = 6, XMaxYMid = 7, XMinYMax = 8, XMidYMax = 9, XMaxYMax = 10 }
    public enum SvgMeetOrSlice { Unknown = 0, Meet = 1, Slice = 2 }
    /// <summary>
    /// MarkerUnits casts these values to ushort, so the numbers must stay as they are.
    /// </summary>
    public enum SvgMarkerUnit { Unknown = 0, UserSpaceOnUse = 1, StrokeWidth = 2 }
    public enum SvgMarkerOrient { Unknown = 0, Auto = 1, Angle = 2 }
}

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes
{
    /// <summary>
    /// There are no explicit values, so Identity is 0 and is the default.
    /// </summary>
    public enum FEComponentTransferTypeEnum { Identity, Table, Discrete, Linear, Gamma }
}
