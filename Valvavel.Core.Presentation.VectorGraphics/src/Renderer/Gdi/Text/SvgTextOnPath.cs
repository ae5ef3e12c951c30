/*
 * Lays text along a path element referenced by URI and produces a GDI path through TextOnPathUtil.
 * SetAttributesFromDom gathers the text, an optional startOffset length and the reference.
 * GetGraphicsPath renders the referenced path again on every call, feeds its points, font and fill
 * colour to TextOnPathUtil, and returns a clone of the result.
 */
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.Shapes;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.Text
{
	[System.Serializable()]
	public class SvgTextOnPath : SvgText
	{
		/// <summary>
		/// Marked NonSerialized, so a deserialized instance has a null reference here until
		/// SetAttributesFromDom runs again.
		/// </summary>
		[System.NonSerialized()]
		SvgURIReference _uriReference;
		/// <summary>
		/// Stays null unless startOffset is present; it is handed to TextOnPathUtil as
		/// PathAlignTOP.
		/// </summary>
		SvgLength _length;
		string _text;

		public SvgTextOnPath(string nodeType) : base(nodeType)
		{
		}

		public override void Invalidate()
		{
			lock (_lockObject) {
				if (_gp != null) {
					_gp.Dispose();
					_gp = null;
				}
			}

			InvalidateBoundingRect();
		}

		public override void SetAttributesFromDom<T>(T svgEl)
		{
			SvgTextOnPathElement SvgEl = svgEl as SvgTextOnPathElement;

			if (SvgEl != null) {
				if (ChildNodesList.Count == 0) {
					// Each child's text is appended to _text; a leading text node later replaces
					// this concatenation.
					foreach (System.Xml.XmlNode child in SvgEl.ChildNodes) {
						_text += child.InnerText;
					}
					string startOffset = SvgEl.GetAttribute("startOffset");
					if (string.IsNullOrEmpty(startOffset) == false) {
						SvgLength length = new SvgLength(SvgEl, "startOffset", SvgLengthDirection.Viewport, startOffset);
						_length = length;
					}
				}
				_uriReference = new SvgURIReference(SvgEl);
				_textAttributes = AttributeReader.GetAttributes(_textAttributes, SvgEl, _gp) as SvgAttributes.TextAttributes;

				// A leading text node's trimmed value overrides the concatenation; e.g. children "
				// Hi" and a tspan holding "there" give "Hi", not " Hithere".
				if (SvgEl.FirstChild != null && SvgEl.FirstChild.NodeType == System.Xml.XmlNodeType.Text) {
					_text = SvgEl.FirstChild.Value.Trim();
				}
			}
		}

		public override System.Drawing.Drawing2D.GraphicsPath GetGraphicsPath()
		{
			lock (_lockObject) {
				// Unlike SvgTSpan, nothing is reused here: _gp is rebuilt on every call.
				_gp = new System.Drawing.Drawing2D.GraphicsPath();

				SvgPathElement SvgPath = _uriReference.ReferencedNode as SvgPathElement;
				// If the reference does not resolve to a path element, _gp stays an empty path and
				// a clone of it is returned.
				if (SvgPath != null) {
					GdiRenderer renderer = new GdiRenderer();
					Shapes.SvgPath path = renderer.GetRenderingNode(SvgPath) as Shapes.SvgPath;
					path.SetAttributesFromDom(SvgPath);
					System.Drawing.Drawing2D.GraphicsPath gp = new System.Drawing.Drawing2D.GraphicsPath();
					gp = path.GetGraphicsPath();


					TextOnPathUtil textOnPath = new TextOnPathUtil();

					// Without text, the literal string Error is laid out.
					if (_text != null) { textOnPath.TextTOP = _text; } else { textOnPath.TextTOP = "Error"; }
					textOnPath.PathColorTOP = path.Attributes.FillColor;
					textOnPath.LetterSpacePercentage = 63;
					textOnPath.PathAlignTOP = _length;
					textOnPath.TextPathPosition = TextPosition.OverPath;

					try {
						// If the font cannot be created from the attributes, the constructor
						// throws and 10-point Arial is used instead.
						textOnPath.FontTOP = new System.Drawing.Font(this.Attributes.FontName, this.Attributes.FontSize, this.Attributes.Font_Style);
					} catch {
						textOnPath.FontTOP = new System.Drawing.Font("Arial", 10f);
					}

					// PathData is read before gp is disposed, so TextOnPathUtil works only from
					// the captured points and types.
					textOnPath.PathDataTOP = gp.PathData;
					gp.Dispose();
					_gp = textOnPath.DrawTextOnPath(Grfx);
				}

				// If DrawTextOnPath yields null, the method falls through and returns null.
				if (_gp != null) {
					return _gp.Clone() as System.Drawing.Drawing2D.GraphicsPath;
				}
			}

			return null;
		}
	}

}
