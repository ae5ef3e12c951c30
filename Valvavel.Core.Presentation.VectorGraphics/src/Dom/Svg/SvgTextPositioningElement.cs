/*
 * Exposes the per-glyph positioning attributes x, y, dx, dy and rotate of a text content element
 * as animated lists parsed from the raw attribute text. Each length list also receives the element
 * itself and an axis direction: horizontal for x and dx, vertical for y and dy.
 */
namespace Valvavel.Core.Presentation.VectorGraphics.Dom.Svg
{
    public class SvgTextPositioningElement : SvgTextContentElement, ISvgTextPositioningElement
    {

		internal SvgTextPositioningElement(string prefix,string localname,string ns,SvgDocument doc) : base (prefix,localname,ns,doc) 
		{
		}

		/// <summary>
		/// ISvgAnimatedLengthList->SvgAnimatedLengthList
		/// </summary>
        public ISvgAnimatedLengthList Dx
        {
            get
            {
                // A new list is built from the current attribute text on every read, and nothing
                // is cached, so a change to dx shows up on the next access.
                return new SvgAnimatedLengthList("dx", GetAttribute("dx"), this, SvgLengthDirection.Horizontal);
            }
        }

		/// <summary>
		/// ISvgAnimatedLengthList->SvgAnimatedLengthList
		/// </summary>
        public ISvgAnimatedLengthList Dy
        {
            get
            {
                return new SvgAnimatedLengthList("dy", GetAttribute("dy"), this, SvgLengthDirection.Vertical);
            }
        }
        
        /// <summary>
        /// ISvgAnimatedNumberList->SvgAnimatedNumberList
        /// </summary>
        public ISvgAnimatedNumberList Rotate
        {
            get
            {

				// Unlike the length lists, rotate is parsed as plain numbers, with no attribute
				// name, owner element or direction passed in.
				return new SvgAnimatedNumberList(GetAttribute("rotate"));
            }
        }

		/// <summary>
		/// ISvgAnimatedLengthList->SvgAnimatedLengthList
		/// </summary>
        public ISvgAnimatedLengthList X
        {
            get
            {
                return new SvgAnimatedLengthList("x", GetAttribute("x"), this, SvgLengthDirection.Horizontal);                
            }
        }

		/// <summary>
		/// ISvgAnimatedLengthList->SvgAnimatedLengthList
		/// </summary>
        public ISvgAnimatedLengthList Y
        {
            get
            {
                return new SvgAnimatedLengthList("y", GetAttribute("y"), this, SvgLengthDirection.Vertical);                                
            }
        }  

    }
}
