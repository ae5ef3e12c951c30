/*
 * Implements a set animation, which jumps to the to value instead of interpolating. OnBegin writes
 * to on the target, OnEnd with fill remove writes back the value captured at load, and repeats
 * change nothing.
 */
using System.Collections.Generic;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg.Rendering;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Smil;
using Valvavel.Core.Presentation.VectorGraphics.Text;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes.Interfaces;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.Animation
{
	public class SvgSet : SvgCommonAnimation
	{
		public SvgSet(string nodetype) : base(nodetype)
		{
			_attributes = new SetAttributes();
		}

		public new SetAttributes Attributes
		{
			get { return (SetAttributes)_attributes; }
			set { _attributes = value; }
		}

		public override void SetAttributesFromDom<T>(T svgEl)
		{
			base.SetAttributesFromDom(svgEl);

			SvgAnimationElement animEl = svgEl as SvgAnimationElement;

			if (animEl != null)
			{
				Attributes.To = animEl.GetAttribute("to");

				_attFrom = new string[1];
				// The target's current value is kept both as from and as initialValue for Reset;
				// this needs _targetNode, which the base call above sets.
				_attFrom[0] = _targetNode.DomNode.GetAttribute(Attributes.AnimationAttribute.AttributeName);
				initialValue = _attFrom[0];
			}
		}

		/// <summary>
		/// No per-frame work is done here: it returns a single zero and leaves the target
		/// unchanged.
		/// </summary>
		public override float[] AnimationFunction(double simpleTime, double activeTime, bool accumulate, bool additive)
		{
			return new float[1];
		}

		public override void OnBegin(double time)
		{
			SetAttribute(Attributes.AnimationAttribute.AttributeName, Attributes.To);
		}

		public override void OnRepeat(double iteration)
		{
		}

		public override void OnEnd(double time)
		{
			if (Attributes.AnimationTiming.Fill == FillType.Remove)
			{
				SetAttribute(Attributes.AnimationAttribute.AttributeName, _attFrom[0]);				
			}
		}
	}
}
