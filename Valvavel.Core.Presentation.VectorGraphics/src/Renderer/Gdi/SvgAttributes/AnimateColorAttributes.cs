/*
 * Holds the attribute sets for an animateColor element, with the same interfaces and groups as
 * AnimateAttributes, so the shared animation code reads attribute name, timing, values and
 * addition for it in the same way.
 */
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes.Interfaces;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg.Rendering;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes
{
	public class AnimateColorAttributes :AnimationCommonAttributes,
		ICoreAttribute, IConditionalAttribute, IAnimationAttributes,
		IAnimationAttributeAttributes, IAnimationTimingAttributes,
		IAnimationValueAttributes, IAnimationAdditionAttributes
	{
/// <summary>
/// Each property passes through to an inherited field that the constructor fills.
/// </summary>
public AnimationAttributes Animation
		{
			get{return animation;}
			set{animation = value;}
		}
public AnimationAttributeAttributes AnimationAttribute
		{
			get{return animationAttribute;}
			set{animationAttribute = value;}
		}
public AnimationTimingAttributes AnimationTiming
		{
			get{return animationTiming;}
			set{animationTiming = value;}
		}
public AnimationValueAttributes AnimationValue
		{
			get{return animationValue;}
			set{animationValue = value;}
		}
public AnimationAdditionAttributes AnimationAddition
		{
			get{return animationAddition;}
			set{animationAddition = value;}
		}
		/// <summary>
		/// All five groups are created here because the animation loading code writes into them
		/// directly after the interface checks.
		/// </summary>
		public AnimateColorAttributes(): base() {
			animation = new AnimationAttributes();
			animationAttribute = new AnimationAttributeAttributes();
			animationTiming = new AnimationTimingAttributes();
			animationValue = new AnimationValueAttributes();
			animationAddition = new AnimationAdditionAttributes();
		}
	}
}
