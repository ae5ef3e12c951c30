/*
 * Copies SVG presentation properties from a styleable element onto a drawing-attribute object used
 * by the GDI renderer. GetAttributes reads each property through GetPropertyValue, converts it to
 * GDI+ types such as caps, joins, fill mode, dash patterns, colours and fonts, and writes it to
 * the target. The private helpers handle the text and font properties. A section runs only when
 * the target implements its interface, so a plain IDrawingAttribute receives paint and stroke
 * settings while text targets also receive spacing, anchor, font and writing mode. Fill, stroke,
 * colour, clip path and filter are resolved only when the target does not already hold them, and
 * the object passed in is the one returned.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes.Interfaces;
using Valvavel.Core.Presentation.VectorGraphics.Text;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes
{
    public class AttributeReader
    {
        /// <summary>
        /// Returns float.MinValue when letter-spacing is empty or SvgNumber.ParseToFloat throws, so
        /// callers can tell "not set" from a real spacing of 0.
        /// </summary>
        private static float GetLetterSpacing(SvgStyleableElement el)
        {
            string LetSp = el.GetPropertyValue("letter-spacing");
            float ls = float.MinValue;
            if (!string.IsNullOrEmpty(LetSp))
            {
                try
                {
                    ls = SvgNumber.ParseToFloat(LetSp);
                }
                catch
                {
                    ls = float.MinValue;
                }
            }
            return ls;
        }

        /// <summary>
        /// Converts font-size to a pixel size. A value ending in % is not parsed and keeps 12. A
        /// value ending in pt is converted using the vertical DPI, but only for
        /// SvgTextContentElement; any other element keeps 12. Otherwise an optional px suffix is
        /// removed and the rest is parsed as a number.
        /// </summary>
        private static float GetFontSize(SvgStyleableElement el)
        {
            string FontSizeStr = el.GetPropertyValue("font-size");
            // A fixed en-US format with '.' as the decimal separator makes "10.5" parse the same
            // whatever the thread culture is.
            System.Globalization.NumberFormatInfo nfi = new CultureInfo("en-US", false).NumberFormat;
            nfi.NumberDecimalSeparator = ".";
            double Fontsize = 12.0;
            if (!FontSizeStr.EndsWith("%"))
            {
                if (FontSizeStr.EndsWith("pt"))
                {
                    if (el is SvgTextContentElement)
                    {
                        // Falls back to 96 DPI when the text element has no Graphics to ask.
                        float DpiY = 96f;
                        if ((el as SvgTextContentElement).grfx != null)
                        {
                            DpiY = (el as SvgTextContentElement).grfx.DpiY;
                        }
                        int PtIndex = FontSizeStr.IndexOf("pt");
                        FontSizeStr = FontSizeStr.Substring(0, PtIndex);
                        float pt = 0.0f;
                        float.TryParse(FontSizeStr, NumberStyles.Float | NumberStyles.AllowThousands, nfi, out pt);
                        // Points are 1/72 inch, so 12pt at 96 DPI gives 96 * 12 / 72 = 16 pixels.
                        Fontsize = DpiY * pt / 72.0f;
                    }
                }
                else
                {
                    if (FontSizeStr.EndsWith("px"))
                    {
                        FontSizeStr = FontSizeStr.Substring(0, FontSizeStr.Length - 2);
                    }
                    // On a parse failure TryParse sets the out value to 0, so an unreadable size
                    // yields 0 rather than the 12 default.
                    double.TryParse(FontSizeStr, NumberStyles.Float | NumberStyles.AllowThousands, nfi, out Fontsize);
                }
            }
            return (float) Fontsize;
        }

        /// <summary>
        /// Walks the comma-separated font-family list in order and keeps the first entry that
        /// yields a GDI+ FontFamily; when none does, Arial is used.
        /// </summary>
        private static FontFamily GetFontFamily(SvgStyleableElement el)
        {
            string FontFamilyStr = el.GetPropertyValue("font-family");
            string[] FontFamilyStrList = FontFamilyStr.Split(',');
            FontFamily ff1 = null;
            foreach (string ff in FontFamilyStrList)
            {
                try
                {
                    // Trims spaces and single or double quotes, so "'Times New Roman'" becomes
                    // Times New Roman.
                    string Str = ff.Trim(new char[] {' ', '\'', '"'});
                    if (Str.ToLower() == "serif")
                    {
                        ff1 = FontFamily.GenericSerif;
                    }
                    else if (Str.ToLower() == "sans-serif")
                    {
                        ff1 = FontFamily.GenericSansSerif;
                    }
                    else if (Str.ToLower() == "monospace")
                    {
                        ff1 = FontFamily.GenericMonospace;
                    }
                    else
                    {
                        // A trailing -bold is removed before lookup, so "Arial-Bold" is looked up
                        // as "Arial"; the weight is not applied here.
                        if (Str.Length >= 5 && Str.Substring(Str.Length - 5).ToLower() == "-bold")
                        {
                            Str = Str.Substring(0, Str.Length - 5);
                        }
                        // FontFamily's constructor throws for a name not installed on the system;
                        // the catch below swallows that, ff1 stays null and the loop tries the
                        // next entry.
                        ff1 = new FontFamily(Str);
                    }
                }
                catch
                {
                    /* Do nothing */
                }
                if (ff1 != null)
                {
                    break;
                }
            }
            if (ff1 == null)
            {
                ff1 = new FontFamily("Arial");
            }
            return ff1;
        }

        /// <summary>
        /// An auto glyph orientation is treated as an angle of "0"; any other value goes to
        /// SvgAngle as given.
        /// </summary>
        private static SvgAngle GetGlyphAngle(SvgStyleableElement el)
        {
            string GlyOri = el.GetPropertyValue("glyph-orientation-vertical");
            if (GlyOri == "auto")
            {
                return new SvgAngle("0", "0", true);
            }
            return new SvgAngle(GlyOri, "0", true);
        }

        /// <summary>
        /// Only an exact "italic" gives Italic; "oblique" and anything else stay Regular.
        /// </summary>
        private static FontStyle GetFontStyle(SvgStyleableElement el)
        {
            FontStyle fst = FontStyle.Regular;
            if (el.GetPropertyValue("font-style") == "italic")
            {
                fst = FontStyle.Italic;
            }
            return fst;
        }

        /// <summary>
        /// Maps text-decoration to a single FontStyle flag, so only one decoration applies, and
        /// only for the exact values "line-through" or "underline".
        /// </summary>
        private static FontStyle GetTextDecoration(SvgStyleableElement el)
        {
            FontStyle fst = FontStyle.Regular;
            string txd = el.GetPropertyValue("text-decoration");
            if (txd == "line-through")
            {
                fst = FontStyle.Strikeout;
            }
            else if (txd == "underline")
            {
                fst = FontStyle.Underline;
            }
            return fst;
        }

        /// <summary>
        /// Fills attributeObject from el and returns it. With a null attributeObject nothing is
        /// read and null is returned. gp is needed only to resolve the color property; without it
        /// RGBColor is left unchanged.
        /// </summary>
        public static IDrawingAttribute GetAttributes(IDrawingAttribute attributeObject, SvgStyleableElement el,
            System.Drawing.Drawing2D.GraphicsPath gp = null)
        {
            string s;
            // Opacity values are written only when the property is non-empty, so an empty string
            // leaves whatever the target already holds.
            if (attributeObject != null)
            {
                s = el.GetPropertyValue("opacity");
                if (s.Length > 0)
                {
                    attributeObject.Opacity = StringUtil.GetFloatValue(s, float.MinValue);
                }

                s = el.GetPropertyValue("fill-opacity");
                if (s.Length > 0)
                {
                    attributeObject.FillOpacity = StringUtil.GetFloatValue(s, float.MinValue);
                }

                s = el.GetPropertyValue("stroke-opacity");
                if (s.Length > 0)
                {
                    attributeObject.StrokeOpacity = StringUtil.GetFloatValue(s, float.MinValue);
                }
            }

            if (attributeObject != null)
            {
                attributeObject.StrokeLineCap =
                    StringUtil.GetLineCapValue(el.GetPropertyValue("stroke-linecap"), LineCap.Custom);
                attributeObject.StrokeLineJoin =
                    StringUtil.GetLineJoinValue(el.GetPropertyValue("stroke-linejoin"), LineJoin.Miter);
                // Values below 1 raise SvgException, so a stroke-miterlimit that parses below 1
                // stops the whole read.
                float miterLimit = StringUtil.GetFloatValue(el.GetPropertyValue("stroke-miterlimit"), float.MinValue);
                if (miterLimit < 1.0F) throw new SvgException(SvgExceptionType.SvgInvalidValueErr, "stroke-miterlimit can not be less then 1");
                attributeObject.StrokeMiterLimit = miterLimit;
                s = el.GetPropertyValue("stroke-width");
                // float.MinValue marks a missing stroke width, so the renderer can tell it apart
                // from an explicit 0.
                if (s.Length == 0)
                {
                    attributeObject.StrokeWidth = float.MinValue;
                }
                else
                {
                    // SvgLength resolves units against the viewport, so lengths such as
                    // percentages become user units here.
                    SvgLength StrokeWidth = new SvgLength(el, "stroke-width", SvgLengthDirection.Viewport, s);
                    attributeObject.StrokeWidth = (float) StrokeWidth.Value;
                }

                String StrokeDashArray = el.GetPropertyValue("stroke-dasharray");
                if (StrokeDashArray.Length == 0 || StrokeDashArray == "none")
                {
                    attributeObject.StrokeDashArray = null;
                }
                else
                {
                    // StrokeWidth must already be set above, because each dash length is divided
                    // by it: GDI+ dash patterns are given in multiples of the pen width. For
                    // example, "6,3" with a stroke width of 3 gives [2, 1].
                    SvgNumberList NumberList = new SvgNumberList(StrokeDashArray);
                    uint Count = NumberList.NumberOfItems;
                    float[] FloatArray = new float[Count];
                    for (uint i = 0; i < Count; i++)
                    {
                        FloatArray[i] = NumberList.GetItem(i).Value/attributeObject.StrokeWidth;
                    }

                    // An odd-length dash list is written out twice to make it even, so "5,3,2"
                    // becomes [5,3,2,5,3,2], and dash and gap then keep alternating.
                    if (Count%2 == 1)
                    {
                        float[] NewFloatArray = new float[Count*2];
                        FloatArray.CopyTo(NewFloatArray, 0);
                        FloatArray.CopyTo(NewFloatArray, Count);
                        FloatArray = NewFloatArray;
                    }
                    attributeObject.StrokeDashArray = FloatArray;
                }

                string StrokeDashOffsetStr = el.GetPropertyValue("stroke-dashoffset");
                if (StrokeDashOffsetStr.Length > 0)
                {
                    SvgLength DashOffset = new SvgLength(el, "stroke-dashoffset", SvgLengthDirection.Viewport, StrokeDashOffsetStr);
                    attributeObject.StrokeDashOffset = (float) DashOffset.Value;
                }
                else
                {
                    attributeObject.StrokeDashOffset = float.MinValue;
                }

                // Fill, stroke, color, clip-path and filter are built only when the target has
                // none yet, so values already on the target are not replaced by the element's own.
                if (attributeObject.Fill == null)
                {
                    GdiSvgPaint fill = new GdiSvgPaint(el, "fill", attributeObject);
                    attributeObject.FillPaintServer = fill;
                    if (fill.FillColor != null) attributeObject.FillColor = fill.FillColor.GdiColor;
                }

                if (attributeObject.Stroke == null)
                {
                    GdiSvgPaint stroke = new GdiSvgPaint(el, "stroke", attributeObject);
                    attributeObject.StrokePaintServer = stroke;
                    if (stroke.FillColor != null) attributeObject.StrokeColor = stroke.FillColor.GdiColor;
                }

                if (attributeObject.RGBColor == Color.Empty)
                {
                    GdiSvgPaint stroke = new GdiSvgPaint(el, "color", attributeObject);
                    if (gp != null)
                    {
                        // Casts to SolidBrush, so this step expects the color paint to produce a
                        // solid brush for gp.
                        attributeObject.RGBColor = ((SolidBrush) stroke.GetBrush(gp)).Color;
                    }
                }

                if (attributeObject.ClipPathPaintServer == null)
                {
                    attributeObject.ClipPathPaintServer =
                        (ClipPathServer) (new GdiSvgPaint(el, "clip-path", attributeObject).PaintServer);
                }

                if (attributeObject.Filter == null)
                {
                    attributeObject.Filter = (FilterServer) (new GdiSvgPaint(el, "filter", attributeObject).PaintServer);
                }
                // A missing or unknown fill-rule falls back to FillMode.Winding.
                attributeObject.FillRule = StringUtil.GetFillRuleValue(el.GetPropertyValue("fill-rule"), FillMode.Winding);
                attributeObject.ClipRule = el.GetPropertyValue("clip-rule");
                s = el.GetPropertyValue("color-rendering");
                ColorRenderingEnum crd;
                // Only the exact strings optimizeSpeed and optimizeQuality are recognised; any
                // other value, including an empty one, gives Auto.
                switch (s)
                {
                    case "optimizeSpeed":
                        crd = ColorRenderingEnum.OptimizeSpeed;
                        break;
                    case "optimizeQuality":
                        crd = ColorRenderingEnum.OptimezeQuality;
                        break;
                    default:
                        crd = ColorRenderingEnum.Auto;
                        break;
                }
                attributeObject.ColorRendering = crd;
            }

            // Each of the following blocks runs only when the target implements that interface; a
            // null target fails every cast and is skipped.
            ITextContentAttribute tca = attributeObject as ITextContentAttribute;
            if (tca != null)
            {
                tca.LetterSpacing = GetLetterSpacing(el);
                tca.TextAnchor = StringUtil.GetTextAnchor(el.GetPropertyValue("text-anchor"));
                tca.Direction = StringUtil.GetDirection(el.GetPropertyValue("direction"));
                // baseline-shift is kept as a trimmed string rather than converted to a length.
                tca.BaselineShift = el.GetPropertyValue("baseline-shift").Trim();
                tca.GlyphOrientationVertical = GetGlyphAngle(el);
                tca.TextDecoration = GetTextDecoration(el);
            }

            IFontAttribute fa = attributeObject as IFontAttribute;
            if (fa != null)
            {
                fa.FontSize = GetFontSize(el);
                fa.Font_Family = GetFontFamily(el);
                fa.FontWeight = el.GetPropertyValue("font-weight");
                // FontName keeps the full raw font-family list, while Font_Family holds only the
                // first entry that resolved.
                fa.FontName = el.GetPropertyValue("font-family");
                fa.Font_Style = GetFontStyle(el);
            }

            ITextAttribute ta = attributeObject as ITextAttribute;
            if (ta != null)
            {
                ta.WritingMode = StringUtil.GetWritingMode(el.GetPropertyValue("writing-mode"));
            }
            if (attributeObject != null)
            {
                string Display = el.GetPropertyValue("display");
                DisplayEnum de;
                // Unrecognised or empty display values map to Inherit rather than to an error.
                switch (Display)
                {
                    case "block":
                        de = DisplayEnum.Block;
                        break;
                    case "none":
                        de = DisplayEnum.None;
                        break;
                    case "inline":
                        de = DisplayEnum.Inline;
                        break;
                    default:
                        de = DisplayEnum.Inherit;
                        break;
                }
                attributeObject.Display = de;

                Display = el.GetPropertyValue("visibility");
                // visibility follows the same pattern as display, with Inherit for anything that
                // is not an exact match.
                switch (Display)
                {
                    case "visible":
                        attributeObject.Visibility = VisibilityEnum.Visible;
                        break;
                    case "hidden":
                        attributeObject.Visibility = VisibilityEnum.Hidden;
                        break;
                    case "collapse":
                        attributeObject.Visibility = VisibilityEnum.Collapse;
                        break;
                    default:
                        attributeObject.Visibility = VisibilityEnum.Inherit;
                        break;
                }
            }

             // ID and Inherits come from el's own attributes through GetAttribute, not from
             // GetPropertyValue as the properties above do.
             if (attributeObject != null) attributeObject.ID = el.GetAttribute("id");
             if (attributeObject != null) attributeObject.Inherits = el.GetAttribute("inherits");
            return attributeObject;
        }
    }
}
