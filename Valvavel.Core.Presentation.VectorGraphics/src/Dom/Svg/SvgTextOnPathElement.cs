/*
 * Represents a text content element with an href. The constructor wires up a URI-reference helper
 * for each instance, and Href returns that helper's animated string.
 */
namespace Valvavel.Core.Presentation.VectorGraphics.Dom.Svg
{
    public class SvgTextOnPathElement : SvgTextContentElement,ISvgURIReference
    {
        private SvgURIReference svgURIReference;
        internal SvgTextOnPathElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) 
        {
            svgURIReference = new SvgURIReference(this);
        }

        public ISvgAnimatedString Href
        {
            get
            {
                return svgURIReference.Href;
            }
        }
    }
}
