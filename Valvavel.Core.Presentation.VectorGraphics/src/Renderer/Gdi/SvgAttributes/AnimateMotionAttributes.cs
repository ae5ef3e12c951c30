/*
 * Holds the attributes of an animateMotion element. It does not implement the attribute-name or
 * value interfaces, so SvgCommonAnimation.SetAttributesFromDom skips those blocks. The motion
 * values, key times, splines and key points are kept instead as plain properties here, alongside
 * path, rotate and origin.
 */
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes.Interfaces;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg.Rendering;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes
{
	public class AnimateMotionAttributes : AnimationCommonAttributes,
		ICoreAttribute, IConditionalAttribute, IAnimationAttributes,
		IAnimationAdditionAttributes, IAnimationTimingAttributes
	{
		/// <summary>
		/// Raw string forms of the motion values and keyframe settings, stored without parsing.
		/// </summary>
		private CalcModeType calcMode;
		private string[] values;
		private string[] keyTimes;
		private string[] keySplines;
		private string[] keyPoints;
		private string from;
		private string to;
		private string by;

		/// <summary>
		/// Motion path data, rotation and origin, which only motion animation carries.
		/// </summary>
		private string path;
		private SvgRotateValue rotate;
		private string origin;
public CalcModeType CalcMode
		{
			get{return calcMode;}
			set{calcMode = value;}
		}
public string[] Values
		{
			get{return values;}
			set{values = value;}
		}
public string[] KeyTimes
		{
			get{return keyTimes;}
			set{keyTimes = value;}
		}
public string[] KeySplines
		{
			get{return keySplines;}
			set{keySplines = value;}
		}
public string[] KeyPoints
		{
			get{return keyPoints;}
			set{keyPoints = value;}
		}
public string From
		{
			get{return from;}
			set{from = value;}
		}
public string To
		{
			get{return to;}
			set{to = value;}
		}
public string By
		{
			get{return by;}
			set{by = value;}
		}
public string Path
		{
			get{return path;}
			set{path = value;}
		}
public SvgRotateValue Rotate
		{
			get{return rotate;}
			set{rotate = value;}
		}
public string Origin
		{
			get{return origin;}
			set{origin = value;}
		}

public AnimationAttributes Animation
		{
			get{return animation;}
			set{animation = value;}
		}
public AnimationAdditionAttributes AnimationAddition
		{
			get{return animationAddition;}
			set{animationAddition = value;}
		}
public AnimationTimingAttributes AnimationTiming
		{
			get{return animationTiming;}
			set{animationTiming = value;}
		}
		/// <summary>
		/// Only the href, addition and timing groups are created, matching the interfaces
		/// implemented. calcMode starts as paced, path and origin as empty strings, and rotate is
		/// built from an empty string.
		/// </summary>
		public AnimateMotionAttributes() : base()
		{
			animation = new AnimationAttributes();
			animationAddition = new AnimationAdditionAttributes();
			animationTiming = new AnimationTimingAttributes();
			calcMode = CalcModeType.Paced;
			path = "";
			rotate = new SvgRotateValue("");
			origin = "";
		}
	}
}
