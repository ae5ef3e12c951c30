namespace Valvavel.Core.Presentation.VectorGraphics.Dom.Svg
{
	using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Xml;

    /// <summary>
    /// With SvgTRefElement, reference character data can be incorporated as a
    /// subobject of a text content element. The character data that is referenced by
    /// SvgTRefElement is called the referenced character sequence.
    /// </summary>
    public class SvgTRefElement : SvgTextPositioningElement, ISvgTRefElement,ISvgURIReference
    {
        /// <summary>
        /// Created once in the constructor so Href and ReferencedElement resolve through the same
        /// reference helper.
        /// </summary>
        SvgURIReference svgURIReference;
		internal SvgTRefElement(string prefix,string localname,string ns,SvgDocument doc) : base (prefix,localname,ns,doc) 
        {
            svgURIReference = new SvgURIReference(this);
		}

		/// <summary>
		/// ISvgAnimatedString->SvgAnimatedString
		/// </summary>
        public ISvgAnimatedString Href
        {
            get
            {
                return svgURIReference.Href;
            }
        }

		/// <summary>
		/// Get the text contents of the character data element referenced by this 
		/// reference (i.e., the value of the href attribute). This method is expected 
		/// to be used by authors who need to obtain an actual string instead of an XBL2 
		/// node when their computation of an XBL2 select query relies on text derived 
		/// from this element (C.2.2 Text Derivation). For DOM implementors, this method 
		/// is expected to retrieve the strings stored in the Text Nodes that are children 
		/// of the referenced element (if there are more than one such child node, they 
		/// should be returned in order and concatenated together).
		/// </summary>
		public string GetText()
		{
            // Any failure while resolving or reading the reference gives an empty string instead
            // of an exception, so rendering continues with no text.
            try
            {
                XmlElement referencedElement = this.ReferencedElement;
                if (referencedElement != null)
                {
                    // InnerText joins the text of all descendants in document order before it goes
                    // through TrimText.
                    return TrimText(referencedElement.InnerText);			    
                }
                return string.Empty;
			}
			catch
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Builds the graphics path from the referenced character data, starting at the
		/// current text position.
		/// </summary>
		protected override void GetGraphicsPath(ref PointF ctp)
		{
			// A new path is built on every call, dropping glyphs from any earlier call.
			_gp = new GraphicsPath();
			// ctp moves to this element's own position first; AddGraphicsPath then advances it,
			// and the caller receives the end position through the ref.
			ctp = GetCurrentTextPosition(this, ctp);
			this.AddGraphicsPath(ref ctp, this.GetText());
		}

		/// <summary>
		/// Get the referenced element (i.e., the element referenced by the href attribute)  
		/// </summary>
        public XmlElement ReferencedElement
        {
            get
            {
                // Null when the reference does not resolve or points at a node that is not an
                // element.
                return this.svgURIReference.ReferencedNode as XmlElement;
            }
        }
    }
}
