/*
 * Sets up a generic animate element: the constructor installs the animate attribute set,
 * Attributes exposes it typed, and SetAttributesFromDom copies DOM attributes through the base
 * class before initializing temporary fields.
 */
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.Animation
{
	public class SvgAnimate : SvgCommonAnimation
	{
		public SvgAnimate(string nodetype)
		: base(nodetype)
		{
            _attributes = new SvgAttributes.AnimateAttributes();
		}
		
		public new SvgAttributes.AnimateAttributes Attributes 
		{ 
			get {return (SvgAttributes.AnimateAttributes)_attributes;}
			set { _attributes = value;}
		}
	
		public  override void SetAttributesFromDom<T>(T svgEl)
		{
            base.SetAttributesFromDom(svgEl);
			InitializeTemporaryFields(svgEl as SvgElement);
		}
	}
}
