/*
 * Moves drawing state between an IDrawingAttribute and SVG presentation attributes, in both
 * directions. SetAttribute parses one attribute name and value into the object and invalidates
 * cached GDI+ fill or stroke objects where the change affects them. UpdateDOMDrawingAttributes
 * writes the object's state back onto an SvgElement, treating float.MinValue and Color.Empty as
 * "not set". Solid brushes become hex colours, while other brushes are turned into linearGradient,
 * radialGradient or pattern definitions and referenced by a Guid id. Each of the three private
 * builders creates a new defs element under the document root, fills in a definition and appends
 * it there.
 */
namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes
{
	#region Using Directives

	using System;
	using System.IO;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.Drawing.Drawing2D;
	using System.Globalization;

	using Valvavel.Core.Presentation.VectorGraphics.Text;
	using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes.Interfaces;
	using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
	using Valvavel.Core.Presentation.VectorGraphics.Dom.Css;

	#endregion Using Directives

	public class AttributeWriter
	{
		/// <summary>
		/// SVG namespace URI passed to every defs, gradient, pattern and stop element created here,
		/// so those nodes belong to the SVG namespace.
		/// </summary>
		private const string NameSpace = "http://www.w3.org/2000/svg";

		/// <summary>
		/// Builds a linearGradient from a GDI+ linear brush. The gradient line runs from the brush
		/// rectangle's top-left corner to its bottom-right corner, and stops come from the brush's
		/// colours.
		/// </summary>
		private static void CreateLinearGradientDefinition(IDrawingAttribute attributeObject, SvgDocument doc, string id, LinearGradientBrush brush, NumberFormatInfo nfi)
		{
			SvgDefsElement defElm = new SvgDefsElement(string.Empty, "defs", NameSpace, doc);
			(doc.RootElement as SvgElement).AppendChild(defElm);
			SvgLinearGradientElement gradientElm = new SvgLinearGradientElement(string.Empty, "linearGradient", NameSpace, doc);
			gradientElm.SetAttribute("id", id);
			// userSpaceOnUse makes x1, y1, x2 and y2 absolute coordinates, which matches the raw
			// rectangle values written below.
			gradientElm.SetAttribute("gradientUnits", "userSpaceOnUse");
			gradientElm.SetAttribute("x1", brush.Rectangle.Left.ToString(nfi));
			gradientElm.SetAttribute("y1", brush.Rectangle.Top.ToString(nfi));
			gradientElm.SetAttribute("x2", brush.Rectangle.Right.ToString(nfi));
			gradientElm.SetAttribute("y2", brush.Rectangle.Bottom.ToString(nfi));

			#region Transform
			// Matrix.Elements holds m11, m12, m21, m22, dx, dy, the same order as SVG's
			// matrix(a,b,c,d,e,f); an identity transform leaves the attribute off.
			if (!brush.Transform.IsIdentity)
			{
				float[] elements = brush.Transform.Elements;
				gradientElm.SetAttribute("gradientTransform", "matrix(" + elements[0].ToString(nfi) + "," + elements[1].ToString(nfi) + "," +
													   elements[2].ToString(nfi) + "," + elements[3].ToString(nfi) + "," +
													   elements[4].ToString(nfi) + "," + elements[5].ToString(nfi) + ")");
			}
			#endregion Transform

			#region Gradient Colors
			try
			{
				// If reading InterpolationColors throws, the catch instead writes two stops from
				// LinearColors at offsets 0 and 1.
				ColorBlend colorArray = brush.InterpolationColors;

				Color[] colors = colorArray.Colors;
				float[] positions = colorArray.Positions;

				int getStep = colors.Length;

				for (int indx = 0; indx < getStep; indx++)
				{
					SvgStopElement stopElm = new SvgStopElement(string.Empty, "stop", NameSpace, doc);

					// Positions run from 0 to 1 along the gradient and map straight onto stop
					// offsets, indexed in step with the colours.
					stopElm.SetAttribute("offset", positions[indx].ToString(nfi));
					// ToArgb gives alpha in the top byte; eight hex digits drop to the last six
					// after removing two. For opaque red, ff ff0000 becomes #ff0000.
					stopElm.SetAttribute("stop-color", "#" + colors[indx].ToArgb().ToString("x8").Remove(0, 2));
					gradientElm.AppendChild(stopElm);
				}
			}
			catch (Exception)
			{
				SvgStopElement stopElm = new SvgStopElement(string.Empty, "stop", NameSpace, doc);
				stopElm.SetAttribute("offset", "0");
				stopElm.SetAttribute("stop-color", "#" + brush.LinearColors[0].ToArgb().ToString("x8").Remove(0, 2));
				gradientElm.AppendChild(stopElm);
				stopElm = new SvgStopElement(string.Empty, "stop", NameSpace, doc);
				stopElm.SetAttribute("offset", "1");
				stopElm.SetAttribute("stop-color", "#" + brush.LinearColors[1].ToArgb().ToString("x8").Remove(0, 2));
				gradientElm.AppendChild(stopElm);
			}
			#endregion Gradient Colors

			defElm.AppendChild(gradientElm);
		}

		/// <summary>
		/// Builds a radialGradient from a GDI+ path brush, centred on CenterPoint, with the same
		/// transform handling as the linear case but with stops reversed.
		/// </summary>
		private static void CreateRadialGradientDefinition(IDrawingAttribute attributeObject, SvgDocument doc, string id, PathGradientBrush brush, NumberFormatInfo nfi)
		{
			SvgDefsElement defElm = new SvgDefsElement(string.Empty, "defs", NameSpace, doc);
			(doc.RootElement as SvgElement).AppendChild(defElm);

			SvgRadialGradientElement gradientElm = new SvgRadialGradientElement(string.Empty, "radialGradient", NameSpace, doc);
			gradientElm.SetAttribute("id", id);
			gradientElm.SetAttribute("gradientUnits", "userSpaceOnUse");
			gradientElm.SetAttribute("cx", brush.CenterPoint.X.ToString(nfi));
			gradientElm.SetAttribute("cy", brush.CenterPoint.Y.ToString(nfi));

			#region Gradient radius
			// Radius is half the diagonal of the brush rectangle; for a 30 by 40 rectangle the
			// diagonal is 50, so r is 25.
			double radius = Math.Sqrt((brush.Rectangle.Width * brush.Rectangle.Width) + (brush.Rectangle.Height * brush.Rectangle.Height)) / 2;
			gradientElm.SetAttribute("r", radius.ToString(nfi));
			#endregion Gradient radius

			#region Transform
			if (!brush.Transform.IsIdentity)
			{
				float[] elements = brush.Transform.Elements;
				gradientElm.SetAttribute("gradientTransform", "matrix(" + elements[0].ToString(nfi) + "," + elements[1].ToString(nfi) + "," +
													   elements[2].ToString(nfi) + "," + elements[3].ToString(nfi) + "," +
													   elements[4].ToString(nfi) + "," + elements[5].ToString(nfi) + ")");
			}
			#endregion Transform

			#region Gradient Colors
			try
			{
				ColorBlend colorArray = brush.InterpolationColors;

				Color[] colors = colorArray.Colors;
				float[] positions = colorArray.Positions;

				int getStep = colors.Length;

				// GDI+ path brush positions run from the boundary (0) to the centre (1), while SVG
				// radial stops run outward from the centre, so stops are emitted in reverse with
				// each offset mirrored. Positions 0, 0.4, 1 with colours A, B, C give C at 0, B at
				// 0.6 and A at 1.
				for (int indx = 0; indx < getStep; indx++)
				{
					SvgStopElement stopElm = new SvgStopElement(string.Empty, "stop", NameSpace, doc);

					stopElm.SetAttribute("offset", (1 - positions[getStep - 1 - indx]).ToString(nfi));
					stopElm.SetAttribute("stop-color", "#" + colors[getStep - 1 - indx].ToArgb().ToString("x8").Remove(0, 2));
					gradientElm.AppendChild(stopElm);
				}
			}
			catch (Exception)
			{
				SvgStopElement stopElm = new SvgStopElement(string.Empty, "stop", NameSpace, doc);
				stopElm.SetAttribute("offset", "0");
				// Fallback runs from the center colour to the first surround colour.
				stopElm.SetAttribute("stop-color", "#" + brush.CenterColor.ToArgb().ToString("x8").Remove(0, 2));
				gradientElm.AppendChild(stopElm);
				stopElm = new SvgStopElement(string.Empty, "stop", NameSpace, doc);
				stopElm.SetAttribute("offset", "1");
				stopElm.SetAttribute("stop-color", "#" + brush.SurroundColors[0].ToArgb().ToString("x8").Remove(0, 2));
				gradientElm.AppendChild(stopElm);
			}
			#endregion Gradient Colors

			defElm.AppendChild(gradientElm);
		}

		/// <summary>
		/// Builds a pattern tile the size of the brush image, anchored at the origin in user space,
		/// whose content is the image embedded as PNG data.
		/// </summary>
		private static void CreatePatternDefinition(IDrawingAttribute attributeObject, SvgDocument doc, string id, TextureBrush brush, NumberFormatInfo nfi)
		{
			Image image;

			SvgDefsElement defElm = new SvgDefsElement(string.Empty, "defs", NameSpace, doc);
			(doc.RootElement as SvgElement).AppendChild(defElm);
			SvgPatternElement patternElm = new SvgPatternElement(string.Empty, "pattern", NameSpace, doc);
			if ((image = brush.Image) != null)
			{
				patternElm.SetAttribute("id", id);
				patternElm.SetAttribute("patternUnits", "userSpaceOnUse");
				patternElm.SetAttribute("x", "0");
				patternElm.SetAttribute("y", "0");
				patternElm.SetAttribute("width", image.Width.ToString());
				patternElm.SetAttribute("height", image.Height.ToString());

				#region Transform
				if (!brush.Transform.IsIdentity)
				{
					float[] elements = brush.Transform.Elements;
					patternElm.SetAttribute("patternTransform", "matrix(" + elements[0].ToString(nfi) + "," + elements[1].ToString(nfi) + "," +
													   elements[2].ToString(nfi) + "," + elements[3].ToString(nfi) + "," +
													   elements[4].ToString(nfi) + "," + elements[5].ToString(nfi) + ")");
				}
				#endregion Transform

				byte[] data;

				// The image is saved as PNG into memory and the stream rewound to 0, so the whole
				// encoded buffer can be read back into data for Base64.
				using (MemoryStream ms = new MemoryStream())
				{
					image.Save(ms, ImageFormat.Png);
					data = new byte[ms.Length];
					ms.Position = 0;
					ms.Read(data, 0, (int)ms.Length);
				}

				// The data URI puts the image inside the SVG itself, so the output needs no
				// separate image file.
				patternElm.SetAttribute("xlink:href", "data:image/png;base64," + Convert.ToBase64String(data));
			}
			defElm.AppendChild(patternElm);
		}

		#region From Dom
		/// <summary>
		/// Applies one SVG attribute by name. A null object or name returns with no change, and
		/// names not listed here are ignored. Float values use float.MinValue as the parse
		/// fallback, which is the value UpdateDOMDrawingAttributes treats as unset.
		/// </summary>
		public static void SetAttribute(IDrawingAttribute attributeObject, string attrName, string attValue)
		{
			if (attributeObject == null)
			{
				return;
			}
			if (attrName == null)
			{
				return;
			}
			switch (attrName)
			{
				case "opacity":
					attributeObject.Opacity = StringUtil.GetFloatValue(attValue, float.MinValue);
					// Clearing Fill and invalidating the paint server's brush stops a brush built
					// before the opacity change from being reused. With Fill null,
					// UpdateDOMDrawingAttributes writes fill from FillColor instead.
					attributeObject.Fill = null;
					if (attributeObject.FillPaintServer != null)
					{
						attributeObject.FillPaintServer.InvalidateBrush();
					}
					break;
				case "fill-opacity":
					attributeObject.FillOpacity = StringUtil.GetFloatValue(attValue, float.MinValue);
					attributeObject.Fill = null;
					if (attributeObject.FillPaintServer != null)
					{
						attributeObject.FillPaintServer.InvalidateBrush();
					}
					break;
				case "stroke-opacity":
					attributeObject.StrokeOpacity = StringUtil.GetFloatValue(attValue, float.MinValue);
					// Stroke changes clear the cached Pen and invalidate both the pen and the
					// brush on the stroke paint server, because the pen carries width, caps, joins
					// and colour together.
					attributeObject.Stroke = null;
					if (attributeObject.StrokePaintServer != null)
					{
						attributeObject.StrokePaintServer.InvalidatePen();
						attributeObject.StrokePaintServer.InvalidateBrush();
					}
					break;
				case "stroke-linecap":
					attributeObject.StrokeLineCap = StringUtil.GetLineCapValue(attValue, LineCap.Custom);
					attributeObject.Stroke = null;
					if (attributeObject.StrokePaintServer != null)
					{
						attributeObject.StrokePaintServer.InvalidatePen();
						attributeObject.StrokePaintServer.InvalidateBrush();
					}
					break;
				case "stroke-linejoin":
					attributeObject.StrokeLineJoin = StringUtil.GetLineJoinValue(attValue, LineJoin.Miter);
					attributeObject.Stroke = null;
					if (attributeObject.StrokePaintServer != null)
					{
						attributeObject.StrokePaintServer.InvalidatePen();
						attributeObject.StrokePaintServer.InvalidateBrush();
					}
					break;
				case "stroke-miterlimit":
					float floatValue = StringUtil.GetFloatValue(attValue, float.MinValue);
					// Values below 1 throw an SvgException. If GetFloatValue returns its
					// float.MinValue fallback, that value also lands here and throws.
					if (floatValue < 1f)
					{
						throw new SvgException(SvgExceptionType.SvgInvalidValueErr, "stroke-miterlimit can not be less then 1");
					}
					attributeObject.StrokeMiterLimit = floatValue;
					break;
				case "stroke-width":
					attributeObject.StrokeWidth = StringUtil.GetFloatValue(attValue, float.MinValue);
					attributeObject.Stroke = null;
					if (attributeObject.StrokePaintServer != null)
					{
						attributeObject.StrokePaintServer.InvalidatePen();
						attributeObject.StrokePaintServer.InvalidateBrush();
					}
					break;
				case "fill":
					// The colour text is parsed through RgbColor; then a new solid brush and a
					// fresh GdiSvgPaint replace the previous fill state.
					attributeObject.FillColor = new RgbColor(attValue).GdiColor;
					attributeObject.Fill = new SolidBrush(attributeObject.FillColor);
					attributeObject.FillPaintServer = new GdiSvgPaint(attributeObject);
					break;
				case "stroke":
					attributeObject.StrokeColor = new RgbColor(attValue).GdiColor;
					attributeObject.Stroke = new Pen(attributeObject.StrokeColor);
					attributeObject.StrokePaintServer = new GdiSvgPaint(attributeObject);
					break;
				case "fill-rule":
					attributeObject.FillRule = StringUtil.GetFillRuleValue(attValue, FillMode.Winding);
					break;
				case "display":
					DisplayEnum display;
					// Unrecognised values, null included, fall to the default case and become
					// Inherit instead of failing.
					switch (attValue)
					{
						case "block":
							display = DisplayEnum.Block;
							break;
						case "none":
							display = DisplayEnum.None;
							break;
						case "inline":
							display = DisplayEnum.Inline;
							break;
						default:
							display = DisplayEnum.Inherit;
							break;
					}
					attributeObject.Display = display;
					break;
				case "visibility":
					VisibilityEnum visibility;
					// Unknown or null visibility values likewise become Inherit.
					switch (attValue)
					{
						case "visible":
							visibility = VisibilityEnum.Visible;
							break;
						case "hidden":
							visibility = VisibilityEnum.Hidden;
							break;
						case "collapse":
							visibility = VisibilityEnum.Collapse;
							break;
						default:
							visibility = VisibilityEnum.Inherit;
							break;
					}
					attributeObject.Visibility = visibility;
					break;
			}
		}

		/// <summary>
		/// Writes the drawing state back onto domElm. Brushes are handled before plain colours, so
		/// FillColor and StrokeColor are written only when no brush exists.
		/// </summary>
		public static void UpdateDOMDrawingAttributes(IDrawingAttribute attributeObject, SvgElement domElm)
		{
			// useUserOverride false ignores the user's regional settings, and the separator is
			// forced to '.', so 1.5 is never written as 1,5.
			CultureInfo cultureInfo = new CultureInfo("en-US", false);
			NumberFormatInfo nfi = cultureInfo.NumberFormat;
			nfi.NumberDecimalSeparator = ".";
			if (attributeObject.Opacity != float.MinValue)
			{
				domElm.SetAttribute("opacity", attributeObject.Opacity.ToString(nfi));
			}
			if (!string.IsNullOrEmpty(attributeObject.ClipRule))
			{
				domElm.SetAttribute("clip-rule", attributeObject.ClipRule);
			}
			// Each listed Display value is written as its lowercase keyword, including inherit.
			switch (attributeObject.Display)
			{
				case DisplayEnum.Block:
				domElm.SetAttribute("display", "block");
				break;
				case DisplayEnum.Inherit:
				domElm.SetAttribute("display", "inherit");
				break;
				case DisplayEnum.Inline:
				domElm.SetAttribute("display", "inline");
				break;
				case DisplayEnum.None:
				domElm.SetAttribute("display", "none");
				break;
			}
			if (attributeObject.Fill != null)
			{
				// A solid brush is written directly as a hex colour. Other brushes become a new
				// definition only when the paint server has no PaintUri; each gets a fresh Guid id
				// and is referenced as url(#id).
				if (attributeObject.Fill is SolidBrush)
				{
					domElm.SetAttribute("fill", "#" + (attributeObject.Fill as SolidBrush).Color.ToArgb().ToString("x8").Remove(0, 2));
				}
				else if (string.IsNullOrEmpty(attributeObject.FillPaintServer.PaintUri))
				{
					if (attributeObject.Fill is LinearGradientBrush)
					{
						string text = Guid.NewGuid().ToString();
						CreateLinearGradientDefinition(attributeObject, domElm.OwnerDocument, text, attributeObject.Fill as LinearGradientBrush, nfi);
						domElm.SetAttribute("fill", "url(#" + text + ")");
					}
					else if (attributeObject.Fill is PathGradientBrush)
					{
						string text = Guid.NewGuid().ToString();
						CreateRadialGradientDefinition(attributeObject, domElm.OwnerDocument, text, attributeObject.Fill as PathGradientBrush, nfi);
						domElm.SetAttribute("fill", "url(#" + text + ")");
					}
					else if (attributeObject.Fill is TextureBrush)
					{
						string text = Guid.NewGuid().ToString();
						CreatePatternDefinition(attributeObject, domElm.OwnerDocument, text, attributeObject.Fill as TextureBrush, nfi);
						domElm.SetAttribute("fill", "url(#" + text + ")");
					}
				}
			}
			if (attributeObject.Stroke != null)
			{
				// Stroke follows the same steps using the pen's brush; for a solid brush the pen's
				// own Color is written.
				if (attributeObject.Stroke.Brush is SolidBrush)
				{
					domElm.SetAttribute("stroke", "#" + attributeObject.Stroke.Color.ToArgb().ToString("x8").Remove(0, 2));
				}
				else if (string.IsNullOrEmpty(attributeObject.StrokePaintServer.PaintUri))
				{
					if (attributeObject.Stroke.Brush is LinearGradientBrush)
					{
						string text = Guid.NewGuid().ToString();
						CreateLinearGradientDefinition(attributeObject, domElm.OwnerDocument, text, attributeObject.Stroke.Brush as LinearGradientBrush, nfi);
						domElm.SetAttribute("stroke", "url(#" + text + ")");
					}
					else if (attributeObject.Stroke.Brush is PathGradientBrush)
					{
						string text = Guid.NewGuid().ToString();
						CreateRadialGradientDefinition(attributeObject, domElm.OwnerDocument, text, attributeObject.Stroke.Brush as PathGradientBrush, nfi);
						domElm.SetAttribute("stroke", "url(#" + text + ")");
					}
					else if (attributeObject.Stroke.Brush is TextureBrush)
					{
						string text = Guid.NewGuid().ToString();
						CreatePatternDefinition(attributeObject, domElm.OwnerDocument, text, attributeObject.Stroke.Brush as TextureBrush, nfi);
						domElm.SetAttribute("stroke", "url(#" + text + ")");
					}
				}
			}
			// FillColor reaches the fill attribute only when no Fill brush exists, so it never
			// overwrites the brush-derived value set above.
			if (attributeObject.FillColor != Color.Empty && attributeObject.Fill == null)
			{
				domElm.SetAttribute("fill", "#" + attributeObject.FillColor.ToArgb().ToString("x8").Remove(0, 2));
			}
			if (attributeObject.FillOpacity != float.MinValue)
			{
				domElm.SetAttribute("fill-opacity", attributeObject.FillOpacity.ToString(nfi));
			}
			if (attributeObject.StrokeColor != Color.Empty && attributeObject.Stroke == null)
			{
				domElm.SetAttribute("stroke", "#" + attributeObject.StrokeColor.ToArgb().ToString("x8").Remove(0, 2));
			}
			if (attributeObject.StrokeOpacity != float.MinValue)
			{
				domElm.SetAttribute("stroke-opacity", attributeObject.StrokeOpacity.ToString(nfi));
			}
			if (attributeObject.StrokeWidth != float.MinValue)
			{
				domElm.SetAttribute("stroke-width", attributeObject.StrokeWidth.ToString(nfi));
			}
			// Visibility is written for each listed enum value by its lowercase keyword, Inherit
			// included.
			switch (attributeObject.Visibility)
			{
				case VisibilityEnum.Collapse:
				domElm.SetAttribute("visibility", "collapse");
				break;
				case VisibilityEnum.Hidden:
				domElm.SetAttribute("visibility", "hidden");
				break;
				case VisibilityEnum.Inherit:
				domElm.SetAttribute("visibility", "inherit");
				break;
				case VisibilityEnum.Visible:
				domElm.SetAttribute("visibility", "visible");
				break;
			}
		}
		#endregion From Dom

	} // class AttributeWriter
}
