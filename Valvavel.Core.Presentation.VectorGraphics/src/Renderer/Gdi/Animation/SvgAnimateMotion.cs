/*
 * Animates an element along a path by treating motion as a transform animation.
 * SetAttributesFromDom reads the timing values, rotate mode and path, which comes from an mpath
 * child's d attribute when one exists. InitializeTemporaryFields turns each path segment into a
 * cumulative-length key. The base interpolation yields a distance along the path,
 * GetAnimationResult converts it to a coordinate and tangent angle, and BuildValue packs both into
 * a matrix() string.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Css;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Dom;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.Animation
{
	public class SvgAnimateMotion : SvgCommonAnimation
	{
		/// <summary>
		/// Tangent angle stored by GetAnimationResult and read by BuildValue for auto rotation.
		/// </summary>
		double angle;		
        private SvgPathSegList _pathList;
        public SvgPathSegList PathList
        {
          get { return _pathList; }
          set { _pathList = value; }
        }

		private SvgMPath _mpath;
		public SvgAnimateMotion(string nodetype)
		: base(nodetype)
		{
            _attributes = new SvgAttributes.AnimateMotionAttributes();
        }
        public new SvgAttributes.AnimateMotionAttributes Attributes
        {
            get { return (SvgAttributes.AnimateMotionAttributes)_attributes; }
            set { _attributes = value; }
        }
		
		public  override void SetAttributesFromDom<T>(T svgEl)
		{
			base.SetAttributesFromDom<T>(svgEl);

            SvgAnimationElement animationSvgEl = svgEl as SvgAnimationElement;
            if(animationSvgEl != null)
            {
                SvgAnimationValue av = new SvgAnimationValue(animationSvgEl);
				
				Attributes.From = av.From;
				Attributes.To = av.To;
				Attributes.By = av.By;
				Attributes.Values = av.Values;
				Attributes.KeyTimes = av.KeyTimes;
				Attributes.KeySplines = av.KeySplines;
				Attributes.CalcMode = av.CalcMode;
                Attributes.Rotate = new SvgRotateValue(animationSvgEl.GetAttribute("rotate"));

                Attributes.KeyPoints = animationSvgEl.GetAttribute("keyPoints").Split(new char[]{';'});

                _attFrom = ParseValue(Attributes.From);
                // An empty from falls back to the translation of the target's current transform,
                // written as "x,y" in invariant culture so the decimal separator stays a dot.
                if(IsEmptyArray(_attFrom))
                {
                    Matrix matrix = _targetNode.GetTransform();
                    Attributes.From = matrix.OffsetX.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + matrix.OffsetY.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    _attFrom = ParseValue(Attributes.From);
                }

                _attBy = ParseValue(Attributes.By);
				_attTo = ParseValue(Attributes.To);
				_attKeyTimes = Attributes.KeyTimes;
				_attKeySplines = Attributes.KeySplines;
				_calcMode = Attributes.CalcMode;
			
				// With several mpath children, the last one processed remains in _mpath.
				foreach(System.Xml.XmlNode xn in animationSvgEl.ChildNodes)
				{
					if (xn is SvgMPathElement)
					{
                        GdiRenderer renderer = new GdiRenderer();
						_mpath = (SvgMPath)renderer.GetRenderingNode(xn as SvgElement);
						_mpath.SetAttributesFromDom<SvgElement>(xn as SvgElement);
						(xn as SvgElement).attributeChangeHandler +=
							new NodeChangeHandler(_mpath.AttributeChange);
						(xn as SvgElement).elementChangeHandler +=
							new NodeChangeHandler(_mpath.NodeChange);
					}
				}
			
				if (_mpath == null)
				{
					Attributes.Path = animationSvgEl.GetAttribute("path");
				}
				else
				{
					Attributes.Path = ((IXmlElement)_mpath.DomNode).GetAttribute("d");
				}
				PathList = new SvgPathSegList(Attributes.Path, false);
				PathList.ParseString(Attributes.Path);
			}
			// The animated attribute is transform because BuildValue emits a matrix.
			_attName = "transform";
			InitializeTemporaryFields(animationSvgEl);
		}

		/// <summary>
		/// With path segments, the values list is replaced by one key per segment holding the
		/// running length at its end, doubled as "x,y" so both ranks interpolate the same distance;
		/// lengths 10 and 5 give "10,10" and "15,15".
		/// </summary>
		protected override void InitializeTemporaryFields(SvgElement el)
		{
			if (PathList.NumberOfItems > 0)
			{
				float len = 0.0f;
				Attributes.Values = new string[PathList.NumberOfItems];
				for (int i = 0; i < PathList.NumberOfItems; i++)
				{
					Attributes.Values[i] = 
						(((SvgPathSeg)PathList.GetItem(i)).Length+len).ToString().Replace(',','.');
					Attributes.Values[i] += "," + Attributes.Values[i];
					len += ((SvgPathSeg)PathList.GetItem(i)).Length;
				}
			}
			_attValues = new string[Attributes.Values.Length][];
			for (int i = 0; i < _attValues.Length;i++)
			{
				_attValues[i] = ParseValue(Attributes.Values[i]);
			}
			base.InitializeTemporaryFields(el);
		}
		
		/// <summary>
		/// Subtracting the key value before _valueIndex, the cumulative length where the segment
		/// starts, gives the distance inside the segment. The angle is interpolated between the
		/// segment's start and end angles; rank 0 returns X, any other rank Y.
		/// </summary>
		protected override float GetAnimationResult(double simpleTime, double activeTime, int rank, double[] values)
		{
			float result = base.GetAnimationResult(simpleTime, activeTime, rank, values);
            
			if (PathList.NumberOfItems > 0)
			{
				SvgPathSeg pathSeg = (SvgPathSeg)PathList.GetItem(PathList.GetPathSegAtLength(result));
				result = result - (float)values[_valueIndex - 1];
                float angle1 = pathSeg.StartAngle;
                float angle2 = pathSeg.EndAngle;
				angle = angle1 + (angle2 - angle1) * (result / pathSeg.Length);
				PointF pf = pathSeg.GetPointAtLength(result);
				if (rank == 0)
				{
					result = pf.X;
				}
				else
				{
					result = pf.Y;
				}
			}
			return (result);
		}
        
		/// <summary>
		/// With key times 0, 0.5, 1 and simpleTime 0.7, i becomes 2 and delta 0.4; bezierAxis picks
		/// the spline point's X or Y as the easing factor.
		/// </summary>
		protected override double SplineCalculation(double simpleTime, double[] values, int bezierAxis)
		{
			int i = 1;
			while (simpleTime > _keyTimes[i]) {i ++;}
			if (i >= values.Length) { i = values.Length - 1;}
			double keydelta = _keyTimes[i]-_keyTimes[i-1];
			double valdelta = values[i]-values[i-1];
			float delta = (float)((simpleTime - _keyTimes[i-1])/keydelta);
			float bezier;
			if (bezierAxis == 0)
			{
				bezier = _splines[i-1].PointOnCubicBezier(delta).X;
			}
			else
			{
				bezier = _splines[i-1].PointOnCubicBezier(delta).Y;
			}

			return (values[i-1] + valdelta * bezier);
		}
        
		/// <summary>
		/// Translates to the point, then rotates by a fixed angle (skipped when zero), the tangent,
		/// or the tangent plus 180 degrees for auto-reverse.
		/// </summary>
		protected override string BuildValue(params float[] val)
		{
            System.Drawing.Drawing2D.Matrix m = new System.Drawing.Drawing2D.Matrix();
            m.Translate(val[0], val[1]);
            
			switch (Attributes.Rotate.Type)
			{
				case RotateType.Angle:
					if (Attributes.Rotate.Value != 0d)
                    {
                        m.Rotate((float)Attributes.Rotate.Value);
                    }
					break;
				case RotateType.Auto:
                    m.Rotate((float)angle);
					break;
				case RotateType.AutoReverse:
                    m.Rotate((float)angle + 180);
					break;
			}
			return "matrix(" + base.BuildValue(m.Elements) + ")";
		}

		public override void OnBegin(double time)
		{
		}
	}
}
