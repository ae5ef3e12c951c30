namespace Valvavel.Core.Presentation.VectorGraphics.Dom.Svg
{
    /// <summary>
    /// The SvgTSpanElement element defines a subtext within a text element 
    /// or another tspan element.
    /// </summary>
    public class SvgTSpanElement : SvgTextPositioningElement, ISvgTSpanElement
    {
		/// <summary>
		/// All positioning lists come from SvgTextPositioningElement; this type adds nothing of its
		/// own.
		/// </summary>
		internal SvgTSpanElement(string prefix,string localname,string ns,SvgDocument doc) : base (prefix,localname,ns,doc) {}
    }
}
