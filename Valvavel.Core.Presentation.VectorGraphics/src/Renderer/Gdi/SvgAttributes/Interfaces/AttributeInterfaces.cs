using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes.Interfaces
{
    /// <summary>
    /// Signature of the IDrawingAttribute.Changed event.
    /// </summary>
    public delegate void SvgAttributeChangedEventHandler(object sender, SvgAttributeChangedEventArgs e);

    public enum XmlSpaceEnum { Default, Preserve }
    /// <summary>
    /// Members mirror the keywords of the SVG property of the same name; Inherit, here and in the
    /// enums below, means the value comes from the parent element.
    /// </summary>
    public enum DisplayEnum { Inline, Block, None, Inherit }
    public enum VisibilityEnum { Visible, Hidden, Collapse, Inherit }
    public enum ColorInterpolationEnum { Auto, sRGB, linearRGB, Inherit }
    public enum ColorRenderingEnum { Auto, OptimizeSpeed, OptimezeQuality, Inherit }
    public enum ImageRenderingEnum { Auto, OptimizeSpeed, OptimizeQuality, Inherit }
    public enum ShapeRenderingEnum { Auto, OptimizeSpeed, CrispEdges, GeometricPrecision, Inherit }
    public enum TextRenderingEnum { Auto, OptimizeSpeed, OptimizeLegibility, GeometricPrecision, Inherit }
    public enum AlignmentBaselineEnum { Auto, Baseline, BeforeEdge, TextBeforeEdge, Middle, Central, AfterEdge, TextAfterEdge, Ideographic, Alphabetic, Hanging, Mathematical, Inherit }

    /// <summary>id and the xml:* attributes of every element.</summary>
    public interface ICoreAttribute
    {
        string ID { get; set; }
        string XmlBase { get; set; }
        string XmlLang { get; set; }
        XmlSpaceEnum XmlSpace { get; set; }
    }

    /// <summary>The conditional processing attributes.</summary>
    public interface IConditionalAttribute
    {
        string RequiredFeatures { get; set; }
        string RequiredExtensions { get; set; }
        string SystemLanguage { get; set; }
    }

    public interface IStyleAttribute
    {
        string Class { get; set; }
        string Style { get; set; }
    }

    public interface IOpacityAttribute
    {
        /// <summary>
        /// SVG opacity runs from 0 (fully transparent) to 1 (opaque); Opacity applies to the whole
        /// element, the other two only to fill and stroke.
        /// </summary>
        float Opacity { get; set; }
        float FillOpacity { get; set; }
        float StrokeOpacity { get; set; }
    }

    /// <summary>Fill, stroke and colour settings.</summary>
    public interface IPaintAttribute
    {
        Color FillColor { get; set; }
        Color StrokeColor { get; set; }
        Color RGBColor { get; set; }
        Brush Fill { get; set; }
        /// <summary>
        /// GDI+ FillMode stands in for the SVG fill-rule: Winding corresponds to nonzero, Alternate
        /// to evenodd.
        /// </summary>
        FillMode FillRule { get; set; }
        string ClipRule { get; set; }
        Pen Stroke { get; set; }
        /// <summary>
        /// Alternating dash and gap lengths, starting with a dash.
        /// </summary>
        float[] StrokeDashArray { get; set; }
        float StrokeDashOffset { get; set; }
        LineCap StrokeLineCap { get; set; }
        LineJoin StrokeLineJoin { get; set; }
        float StrokeMiterLimit { get; set; }
        float StrokeWidth { get; set; }
        ColorInterpolationEnum ColorInterpolation { get; set; }
        ColorRenderingEnum ColorRendering { get; set; }
    }

    /// <summary>The graphics (display and rendering hint) properties.</summary>
    public interface IGraphicsAttribute
    {
        DisplayEnum Display { get; set; }
        VisibilityEnum Visibility { get; set; }
        ImageRenderingEnum ImageRendering { get; set; }
        ShapeRenderingEnum ShapeRendering { get; set; }
        TextRenderingEnum TextRendering { get; set; }
    }

    /// <summary>Properties handed to controls embedded in a drawing.</summary>
    public interface IEmbeddedControlAttribute
    {
        /// <summary>
        /// Non-generic table, so keys and values carry no type and readers must cast them.
        /// </summary>
        Hashtable CtrlProperties { get; set; }
    }

    /// <summary>Everything a drawn element carries: paint, opacity, display, clip and filter.</summary>
    public interface IDrawingAttribute : ICoreAttribute, IStyleAttribute, IOpacityAttribute, IPaintAttribute, IGraphicsAttribute, IEmbeddedControlAttribute
    {
        GdiSvgPaint FillPaintServer { get; set; }
        GdiSvgPaint StrokePaintServer { get; set; }
        ClipPathServer ClipPathPaintServer { get; set; }
        FilterServer Filter { get; set; }
        string Inherits { get; set; }
        event SvgAttributeChangedEventHandler Changed;
    }

    public interface IClipPathAttribute
    {
        SvgUnitType ClipPathUnits { get; set; }
    }

    public interface IGradientAttribute
    {
        SvgStop[] Stops { get; set; }
        SvgUnitType GradientUnits { get; set; }
        Matrix GradientTransform { get; set; }
        SvgSpreadMethod SpreadMethod { get; set; }
    }

    public interface IPatternAttribute
    {
        /// <summary>
        /// PatternUnits governs X, Y, Width and Height; PatternContentUnits governs the coordinates
        /// of the pattern's children.
        /// </summary>
        SvgUnitType PatternUnits { get; set; }
        SvgUnitType PatternContentUnits { get; set; }
        Matrix PatternTransform { get; set; }
        float X { get; set; }
        float Y { get; set; }
        float Width { get; set; }
        float Height { get; set; }
        RectangleF ViewBox { get; set; }
    }

    public interface IImageAttribute
    {
        float X { get; set; }
        float Y { get; set; }
        float Width { get; set; }
        float Height { get; set; }
        RectangleF ViewBox { get; set; }
    }

    public interface IMarkerAttribute
    {
        SvgMarkerGraphicsNode MarkerStart { get; set; }
        SvgMarkerGraphicsNode MarkerMid { get; set; }
        SvgMarkerGraphicsNode MarkerEnd { get; set; }
    }

    /// <summary>Position and writing mode of a text element.</summary>
    public interface ITextAttribute
    {
        float X { get; set; }
        float Y { get; set; }
        float Dx { get; set; }
        float Dy { get; set; }
        float Rotate { get; set; }
        /// <summary>
        /// Vertical writing is expressed through GDI+ text flags such as DirectionVertical rather
        /// than a dedicated enum.
        /// </summary>
        StringFormatFlags WritingMode { get; set; }
    }

    /// <summary>The text content properties.</summary>
    public interface ITextContentAttribute
    {
        AlignmentBaselineEnum AlignmentBaseline { get; set; }
        string BaselineShift { get; set; }
        /// <summary>
        /// Right-to-left text is carried as StringFormatFlags.DirectionRightToLeft.
        /// </summary>
        StringFormatFlags Direction { get; set; }
        ISvgAngle GlyphOrientationVertical { get; set; }
        ISvgAngle GlyphOrientationHorizontal { get; set; }
        ISvgAnimatedLength Kerning { get; set; }
        float LetterSpacing { get; set; }
        /// <summary>
        /// StringAlignment stands in for text-anchor: Near for start, Center for middle, Far for
        /// end.
        /// </summary>
        StringAlignment TextAnchor { get; set; }
        /// <summary>
        /// FontStyle carries the decoration flags, Underline and Strikeout.
        /// </summary>
        FontStyle TextDecoration { get; set; }
    }

    public interface IFontAttribute
    {
        /// <summary>
        /// The GDI+ family object, held alongside FontName as a plain string.
        /// </summary>
        FontFamily Font_Family { get; set; }
        string FontName { get; set; }
        float FontSize { get; set; }
        ISvgAnimatedNumber FontSizeAdjust { get; set; }
        FontStyle Font_Style { get; set; }
        /// <summary>
        /// Kept as a string because SVG font-weight takes keywords such as bold as well as numbers.
        /// </summary>
        string FontWeight { get; set; }
    }
}
