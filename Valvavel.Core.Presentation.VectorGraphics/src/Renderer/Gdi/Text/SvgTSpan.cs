/*
 * Renders a tspan run as a GDI path using the element's own inner text. SetAttributesFromDom reads
 * x, y, dx, dy and the text, then lets AttributeReader fill in the rest. GetGraphicsPath builds
 * the path once from the origin and returns clones. Invalidate, under the same lock, disposes that
 * cache so the next call rebuilds it.
 */
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.Text
{
	[System.Serializable()]
	public class SvgTSpan : SvgTextContent
	{
		public SvgTSpan(string nodeType) : base(nodeType)
		{
		}

		public override System.Drawing.Drawing2D.GraphicsPath GetGraphicsPath()
		{
			lock (_lockObject) {
				// The path is computed only on the first request after construction or Invalidate;
				// the lock keeps two threads from both building it.
				if (_gp == null) {
					_gp = new System.Drawing.Drawing2D.GraphicsPath();
					System.Drawing.PointF ctp = new System.Drawing.PointF(0, 0);
					GetGraphicsPath(ref ctp, _gp);
				}

				// Returning a clone keeps callers from disposing or altering the cached path.
				return _gp.Clone() as System.Drawing.Drawing2D.GraphicsPath;
			}
		}

		public override void Invalidate()
		{
			lock (_lockObject) {
				if (_gp != null) {
					_gp.Dispose();
					_gp = null;
				}
			}

			// The bounding rectangle is cleared outside the lock, after the path has already been
			// dropped.
			InvalidateBoundingRect();
		}

		public override void SetAttributesFromDom<T>(T svgEl)
		{
			SvgTSpanElement SvgEl = svgEl as SvgTSpanElement;

			if (SvgEl != null && ChildNodesList.Count == 0) {
				string xPos = SvgEl.GetAttribute("x");
				SvgLength length;
				if (string.IsNullOrEmpty(xPos) == false) {
					length = new SvgLength(SvgEl, "x", SvgLengthDirection.Viewport, xPos);
					_textAttributes.X = (float)length.Value;
				}

				xPos = SvgEl.GetAttribute("y");
				if (string.IsNullOrEmpty(xPos) == false) {
					length = new SvgLength(SvgEl, "y", SvgLengthDirection.Viewport, xPos);
					_textAttributes.Y = (float)length.Value;
				}

				xPos = SvgEl.GetAttribute("dx");
				if (string.IsNullOrEmpty(xPos) == false) {
					length = new SvgLength(SvgEl, "dx", SvgLengthDirection.Viewport, xPos);
					_textAttributes.Dx = (float)length.Value;
				}

				xPos = SvgEl.GetAttribute("dy");
				if (string.IsNullOrEmpty(xPos) == false) {
					length = new SvgLength(SvgEl, "dy", SvgLengthDirection.Viewport, xPos);
					_textAttributes.Dy = (float)length.Value;
				}

				// InnerText joins all descendant text without trimming, unlike SvgTRef, which
				// trims its referenced text.
				_textAttributes.TextContent = SvgEl.InnerText;
				_textAttributes = AttributeReader.GetAttributes(_textAttributes, SvgEl, _gp) as SvgAttributes.TextAttributes;
			}
		}

		public override void SetAttribute(string attName, string attValue)
		{
			base.SetAttribute(attName, attValue);
			// Values other than line-through or underline, such as none, reset to Regular;
			// Invalidate then discards the cached path so the next GetGraphicsPath lays out the
			// new style.
			if (attName == "text-decoration") {
				System.Drawing.FontStyle setFontStyle = System.Drawing.FontStyle.Regular;
				if (attValue == "line-through") {
					setFontStyle = System.Drawing.FontStyle.Strikeout;
				} else if (attValue == "underline") {
					setFontStyle = System.Drawing.FontStyle.Underline;
				}
				_textAttributes.TextDecoration = setFontStyle;
				Invalidate();
			}
		}
	}
}
