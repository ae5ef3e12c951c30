/*
 * Builds a GDI text node whose characters come from another element named by a URI reference, not
 * from its own children. SetAttributesFromDom creates the reference first. It then reads x, y, dx
 * and dy as viewport lengths, pulls the referenced text through Text, and passes the attributes to
 * AttributeReader. GetGraphicsPath later builds the path once under the shared lock and caches it.
 */
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using System.Xml;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.Text
{
	using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes;

	[System.Serializable()]
	public class SvgTRef : SvgTextContent
	{
		/// <summary>
		/// Href and ReferencedElement dereference this without a check, so SetAttributesFromDom
		/// must run before either is read; Text catches the failure and yields an empty string
		/// instead.
		/// </summary>
		SvgURIReference _uriReference;

		string _text;

		public SvgTRef(string nodeType) : base(nodeType)
		{
			_text = string.Empty;
		}

		public string Text {
			get {
				// An empty cache triggers a fresh lookup, so a reference that resolves to blank
				// text is looked up again on every read.
				if (string.IsNullOrEmpty(_text)) {
					try {
						var ReferencedElement = this.ReferencedElement;
						if (ReferencedElement != null)
							_text = ReferencedElement.InnerText.Trim();
						else
							_text = string.Empty;
					} catch { _text = string.Empty; }
				}
				return _text;
			}
		}

		public ISvgAnimatedString Href { get { return _uriReference.Href; } }

		public XmlElement ReferencedElement { get { return _uriReference.ReferencedNode as XmlElement; } }

		public override void SetAttributesFromDom<T>(T svgEl)
		{
			SvgTRefElement SvgEl = svgEl as SvgTRefElement;
			_uriReference = new SvgURIReference(SvgEl);

			// Position attributes are read only while the node has no child rendering nodes; if
			// the cast fails, none of them are touched.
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

				// Text resolves here only because the reference was built at the top of this
				// method; creating _uriReference after this point would make Text fall back to
				// empty.
				_textAttributes.TextContent = this.Text;

				// The reader's result replaces _textAttributes; the as cast leaves it null if the
				// result is not TextAttributes.
				_textAttributes = AttributeReader.GetAttributes(_textAttributes, SvgEl, _gp) as SvgAttributes.TextAttributes;
			}
		}

		public override void SetAttribute(string attName, string attValue)
		{
			base.SetAttribute(attName, attValue);
			// Any value other than line-through or underline, such as none, resets the decoration
			// to Regular before Invalidate is called.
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

		protected override void GetGraphicsPath(ref System.Drawing.PointF ctp, System.Drawing.Drawing2D.GraphicsPath gp)
		{
			// ctp is replaced by GetCurrentTextPosition's result before the base class lays out
			// from it, and the caller sees the final position through ref.
			ctp = GetCurrentTextPosition(ctp);
			base.GetGraphicsPath(ref ctp, gp);
		}

		public override System.Drawing.Drawing2D.GraphicsPath GetGraphicsPath()
		{
			// The path is built once, starting at (0,0), and cached in _gp; callers receive a
			// clone, so disposing or transforming it leaves the cache intact.
			lock (_lockObject) {
				if (_gp == null) {
					_gp = new System.Drawing.Drawing2D.GraphicsPath();
					System.Drawing.PointF ctp = new System.Drawing.PointF(0, 0);
					GetGraphicsPath(ref ctp, _gp);
				}

				return _gp.Clone() as System.Drawing.Drawing2D.GraphicsPath;
			}
		}
	}
}
