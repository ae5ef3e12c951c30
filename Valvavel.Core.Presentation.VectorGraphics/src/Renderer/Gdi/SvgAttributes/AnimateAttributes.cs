/*
 * Groups every attribute set an animate element carries: core, conditional, href, attribute name,
 * timing, value and addition. The constructor creates all five attribute objects in the inherited
 * fields, so SvgCommonAnimation.SetAttributesFromDom, which tests _attributes against each
 * interface, fills every block without hitting null objects.
 */
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes.Interfaces;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg.Rendering;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes
{
	public class AnimateAttributes : AnimationCommonAttributes,
		ICoreAttribute, IConditionalAttribute, IAnimationAttributes,
		IAnimationAttributeAttributes, IAnimationTimingAttributes,
		IAnimationValueAttributes, IAnimationAdditionAttributes
	{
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
		/// The properties only wrap these fields, so replacing one through a setter replaces the
		/// object the animation code writes into.
		/// </summary>
		public AnimateAttributes(): base() {
			animation = new AnimationAttributes();
			
			animationAttribute = new AnimationAttributeAttributes();
			animationTiming = new AnimationTimingAttributes();
			animationValue = new AnimationValueAttributes();
			animationAddition = new AnimationAdditionAttributes();
		}
	}
}
