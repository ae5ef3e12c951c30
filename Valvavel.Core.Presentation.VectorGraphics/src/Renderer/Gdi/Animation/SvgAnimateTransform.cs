/*
 * Animates an element's transform attribute: SetAttributesFromDom maps the type attribute to a
 * TypeType, and BuildValue turns the interpolated numbers into a single matrix() value for that
 * transform kind.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.Animation
{
	public class SvgAnimateTransform : SvgCommonAnimation
	{
		public SvgAnimateTransform(string nodetype)
		: base(nodetype)
		{
            _attributes = new SvgAttributes.AnimateTransformAttributes();
        }
        public new SvgAttributes.AnimateTransformAttributes Attributes
        {
            get { return (SvgAttributes.AnimateTransformAttributes)_attributes; }
            set { _attributes = value; }
        }
		
		public  override void SetAttributesFromDom<T>(T svgEl)
		{
            base.SetAttributesFromDom(svgEl);

			SvgAnimationElement aSvgEl = svgEl as SvgAnimationElement;
			if (aSvgEl != null )
			{
				// Only scale, rotate, skewX and skewY are mapped; any other type value, including
				// translate, leaves Type at its current setting.
				if (aSvgEl.HasAttribute("type"))
				{
					switch (aSvgEl.GetAttribute("type"))
					{
						case "scale":
							Attributes.Type = TypeType.Scale;
							break;
						case "rotate":
							Attributes.Type = TypeType.Rotate;
							break;
						case "skewX":
							Attributes.Type = TypeType.SkewX;
							break;
						case "skewY":
							Attributes.Type = TypeType.SkewY;
							break;
					}
				}
			}
			
			_attName = "transform";
			InitializeTemporaryFields(aSvgEl);
		}
		
		/// <summary>
		/// Rotate uses a centre point when _valQuanty is 3, and scale with one value scales both
		/// axes equally, so scale 2 yields elements 2, 0, 0, 2, 0, 0, formatted by the base class
		/// inside matrix(...).
		/// </summary>
		protected override string BuildValue(params float[] val)
		{
            System.Drawing.Drawing2D.Matrix m = new System.Drawing.Drawing2D.Matrix();
			switch (Attributes.Type)
			{
				case TypeType.Rotate:
					if (_valQuanty == 3) 
                    { 
                        m.RotateAt(val[0], new PointF(val[1], val[2]));
                    }
                    else 
                    { 
                        m.Rotate(val[0]);
                    }
					break;
				case TypeType.Scale:
					if (_valQuanty == 1) 
                    { 
                        m.Scale(val[0], val[0]);
                    }
                    else 
                    { 
                        m.Scale(val[0], val[1]);
                    }
					break;
				case TypeType.SkewX:
					// Shear takes the tangent of the angle, converted from degrees.
					m.Shear((float)Math.Tan(val[0] * Math.PI / 180.0), 0);
					break;
				case TypeType.SkewY:
					m.Shear(0, (float)Math.Tan(val[0] * Math.PI / 180.0));
					break;
				case TypeType.Translate:
					m.Translate(val[0], val[1]);
					break;
			}
			return "matrix(" + base.BuildValue(m.Elements) + ")";
		}
		
		public override void OnBegin(double time)
		{
		
		}
	}
}
