/*
 * Turns an SVG path element's segment list into a GDI+ GraphicsPath and writes the node's state
 * back to the SVG DOM. Attributes arrive one at a time through SetAttribute or all at once through
 * SetAttributesFromDom. New path data discards the cached GraphicsPath, so GetGraphicsPath
 * rebuilds it on its next call, under the shared lock. GetGraphicsPath returns a clone, so the
 * cache stays owned by the node and callers dispose what they receive. UpdateDomElement writes the
 * path data, pathLength and any non-identity transform using a '.' decimal separator. The marker
 * members expose segment points and angles from the segment list.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml;
using System.Globalization;

using Valvavel.Core.Presentation.VectorGraphics;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes;
using Valvavel.Core.Presentation.VectorGraphics.Text;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.Shapes
{
	[Serializable()]
	public class SvgPath : GDIPathGraphicsNode, ISharpMarkerHost
	{
		PathAttributes _pathAttributes = null;
		/// <summary>
		/// Cached geometry built lazily by GetGraphicsPath, where null means it must be rebuilt; it
		/// is not serialised, so a deserialised node rebuilds it on first use.
		/// </summary>
		[NonSerialized]
		GraphicsPath _gp = null;
		/// <summary>
		/// Read by GetTransform, which treats null as the identity matrix.
		/// </summary>
		ISvgAnimatedTransformList _transform;

        
        public SvgPath(string nodeType):base(nodeType)
		{
			_pathAttributes = new PathAttributes();
			// Changes made on the attribute object to path data, path length or stroke then reset
			// the cached bounding rectangle.
			_pathAttributes.Changed += SvgAttributes_Changed;
			_gp = null;
			// Assigned through the property rather than the field so the CTM cache is marked stale
			// as well.
			TransformAttribute = null;
		}

        #region GraphicsNode Implementation
        protected override  Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes.Interfaces.IDrawingAttribute GetDrawingAttribute()
        {
            return _pathAttributes;
        }

        protected override Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes.Interfaces.IGraphicsAttribute GetGraphicsAttribute()
        {
            return _pathAttributes;
        }

        protected virtual void SvgAttributes_Changed(object sender,  Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes.Interfaces.SvgAttributeChangedEventArgs e)
        {
            // Any other attribute name leaves the bounding rectangle untouched.
            switch (e.AttributeName)
            {
                case "PathSegList":
                case "PathLength":
                case "Stroke":
                case "StrokeWidth":
                    {
                        this.InvalidateBoundingRect();
                        break;
                    }
            }
        }

        #endregion


        #region SVGPath Implementation

        public PathAttributes Attributes
		{
			get
			{
				return _pathAttributes;
			}
		}
        
        public ISvgAnimatedTransformList TransformAttribute
        {
            get { return _transform; }
            set
            {
                _transform = value;
                this.InvalidateCTMTransformMatrix();
            }
        }

		public override Matrix GetTransform()
		{
			Matrix mat = new Matrix();
			if(_transform != null)
			{
				// AnimVal is cast to the concrete SvgTransformList to read TotalMatrix, whose six
				// components are copied into a GDI+ Matrix in a, b, c, d, e, f order.
				SvgMatrix transformedMatrix=((SvgTransformList)_transform.AnimVal).TotalMatrix;
				mat = new Matrix(transformedMatrix.A, transformedMatrix.B, transformedMatrix.C, transformedMatrix.D, transformedMatrix.E, transformedMatrix.F);
			}
			return mat;
		}

		public override void SetAttribute(string attName, string attValue)
		{
			switch(attName)
			{
				case "d":
				{
                    // The new segment list replaces the old one, and Invalidate discards the
                    // cached GraphicsPath so the next GetGraphicsPath call builds from the new
                    // data.
                    _pathAttributes.PathSegList = new SvgPathSegList(attValue, false);
                    Invalidate();
					break;
				}
				case "pathLength":
				{
					// 0 is the fallback handed to the parser for this attribute.
					_pathAttributes.PathLength = StringUtil.GetFloatValue(attValue, 0);
					break;
				}
				case "transform":
				{
					// Assigned through the property so the CTM cache is reset too.
					TransformAttribute = new SvgAnimatedTransformList(attValue);
					break;
				}
				default:
				{
					base.SetAttribute(attName, attValue);
					break;
				}
			}
		}

		public override void SetAttributesFromDom<T>(T svgEl)
		{
            if (svgEl is SvgPathElement svgPath)
            {
                // Segment list and length are set before Invalidate so that the rebuild below uses
                // the new data.
                _pathAttributes.PathSegList = new SvgPathSegList(svgPath.GetPropertyValue("d"), false);
                _pathAttributes.PathLength = StringUtil.GetFloatValue(svgPath.GetPropertyValue("pathLength"), 0);

                Invalidate();
                // Builds the cache and drops the returned clone, so _gp is already filled when it
                // is handed to AttributeReader on the next line.
                GetGraphicsPath().Dispose();

                // The reader's result replaces the attributes object and is cast back to
                // PathAttributes.
                _pathAttributes = (PathAttributes)AttributeReader.GetAttributes(_pathAttributes, svgPath, _gp);
                _transform = new SvgAnimatedTransformList(svgPath.GetAttribute("transform"));
                // Each marker property is resolved as a paint server on the element and cast to a
                // marker node.
                _pathAttributes.MarkerStart = (SvgMarkerGraphicsNode)new GdiSvgPaint(svgPath, "marker-start", _pathAttributes).PaintServer;
                _pathAttributes.MarkerMid = (SvgMarkerGraphicsNode)new GdiSvgPaint(svgPath, "marker-mid", _pathAttributes).PaintServer;
                _pathAttributes.MarkerEnd = (SvgMarkerGraphicsNode)new GdiSvgPaint(svgPath, "marker-end", _pathAttributes).PaintServer;
            }
        }
		
		public override GraphicsPath GetGraphicsPath()
		{
			lock(_lockObject)
			{
				if(_gp == null)
				{
					_gp = new GraphicsPath();
					// startPoint remembers where the current subpath began so closepath can return
					// to it, and lastPoint is the pen position from which each segment starts.
					PointF startPoint = new PointF(0.0f, 0.0f), lastPoint = new PointF(0.0f, 0.0f);
                    SvgPathSegList pathStringSegList = (SvgPathSegList) _pathAttributes.PathSegList;
                    // The path text is parsed again on every rebuild, so the items read below
                    // match the current text.
                    pathStringSegList.ParseString(pathStringSegList.PathText);
                    int numberOfItems = pathStringSegList.NumberOfItems;
					for(int i=0; i<numberOfItems; i++)
					{
						SvgPathSeg item =  (SvgPathSeg)pathStringSegList.GetItem(i);
						if(item is SvgPathSegMoveto)
						{
							SvgPathSegMoveto arg = (SvgPathSegMoveto)item;
							// A moveto opens a new figure without drawing anything, so the next
							// segment starts from its point.
							_gp.StartFigure();
							lastPoint = startPoint = arg.AbsXY;
						}
						else if(item is SvgPathSegLineto)
						{
							SvgPathSegLineto arg = (SvgPathSegLineto)item;
							PointF endPoint = arg.AbsXY;
							_gp.AddLine(lastPoint.X, lastPoint.Y, endPoint.X, endPoint.Y);
							lastPoint = endPoint;
						}
						else if(item is SvgPathSegCurveto)
						{
							SvgPathSegCurveto arg = (SvgPathSegCurveto)item;
							PointF endPoint = arg.AbsXY;
							PointF x1_1 = arg.CubicX1Y1;
							PointF x2_2 = arg.CubicX2Y2;
							// The bezier starts at the pen position, takes both control points
							// from the segment and ends at the segment's absolute end point.
							_gp.AddBezier(lastPoint.X, lastPoint.Y, 
								x1_1.X, x1_1.Y,
								x2_2.X, x2_2.Y,
								endPoint.X, endPoint.Y
								);
							lastPoint = endPoint;
						}
						else if(item is SvgPathSegArc)
						{
							SvgPathSegArc arg = (SvgPathSegArc)item;
							PointF endPoint = arg.AbsXY;
                            // An arc that ends where it starts draws nothing, but the pen still
                            // moves to the end point below.
                            if(!lastPoint.Equals(endPoint))
                            {
					            // A zero radius turns the arc into a straight line.
					            if(arg.R1 == 0 || arg.R2 == 0)
					            {
						            _gp.AddLine(lastPoint, endPoint);
					            }
					            else
					            {
						            CalculatedArcValues arcValues = arg.ArcValues;
						            GraphicsPath gp=new GraphicsPath();
						            gp.StartFigure();
						            // GDI+ draws arcs on an axis-aligned ellipse given by its
						            // bounding box: a centre of (50,50) with corrected radii 20
						            // and 10 gives a box at (30,40) that is 40 by 20, swept from
						            // the computed start angle by the computed extent.
						            gp.AddArc(arcValues.Cx - arcValues.CorrRx, 
							            arcValues.Cy - arcValues.CorrRy,
							            arcValues.CorrRx * 2, 
							            arcValues.CorrRy * 2, 
							            arcValues.AngleStart, 
							            arcValues.AngleExtent);
						            // The arc's rotation is applied afterwards by rotating the
						            // temporary path about the ellipse centre.
						            Matrix mat = new Matrix();
						            mat.RotateAt(arg.Angle, 
							            new PointF(arcValues.Cx, arcValues.Cy));					
						            gp.Transform(mat);
						            // connect set to true joins the arc to the current figure
						            // instead of starting a separate one.
						            _gp.AddPath(gp, true);
					            }
                            }
							lastPoint = endPoint;
						}
                        else if(item is SvgPathSegClosePath)
                        {
                            _gp.CloseFigure();
                            // After closing, the pen returns to the subpath start, so a following
                            // segment without a moveto begins there.
                            lastPoint = startPoint;
                        }
					}
				}
				// The fill rule is applied on every call, even when the cache is reused, so a
				// changed rule takes effect without a rebuild.
				_gp.FillMode=_pathAttributes.FillRule;
				// A clone is returned so callers can dispose it without affecting the cache.
				return _gp.Clone() as GraphicsPath;
			}
		}

        /// <summary>
        /// Disposes and clears the cache under the same lock that GetGraphicsPath uses, then resets
        /// the bounding rectangle.
        /// </summary>
        public override void Invalidate()
        {
            lock (this._lockObject)
            {
                if (this._gp != null)
                {
                    this._gp.Dispose();
                    this._gp = null;
                }
            }
            this.InvalidateBoundingRect();
            
        }

		public override void UpdateDomElement(ISvgElement pNode)
		{
            if (pNode is SvgElement parentNode)
            {
            
                SvgDocument doc = parentNode.OwnerDocument;
                // Static stays set while the element's attributes are rewritten and is cleared at
                // the end.
                doc.Static = true;

                SvgPathElement pathEl;
                // With no DOM node yet, a new path element is created, recorded as DomNode and
                // appended to the parent.
                if (DomNode == null)
                {
                    pathEl = new SvgPathElement(string.Empty, "path", NameSpace, doc);
                    DomNode = pathEl;
                    parentNode.AppendChild(pathEl);
                }

                if (DomNode as SvgPathElement != null)
                {
                    pathEl = (SvgPathElement) DomNode;
                
                    // An en-US format with '.' as the decimal separator writes 1.5 as "1.5"
                    // whatever the current culture.
                    System.Globalization.NumberFormatInfo numberStringFormat = new System.Globalization.CultureInfo("en-US", false).NumberFormat;
                    numberStringFormat.NumberDecimalSeparator = ".";

                    AttributeWriter.UpdateDOMDrawingAttributes(_pathAttributes, pathEl);
				

                    // float.MaxValue is treated as unset, so pathLength is written only for other
                    // values.
                    if(_pathAttributes.PathLength != float.MaxValue)
                        pathEl.SetAttribute("pathLength", _pathAttributes.PathLength.ToString(numberStringFormat));

                    // Path text is written only when the list has segments and is the concrete
                    // type that holds that text.
                    if(_pathAttributes.PathSegList.NumberOfItems > 0
                        && _pathAttributes.PathSegList is SvgPathSegList)
                    {
                        pathEl.SetAttribute("d", ((SvgPathSegList)_pathAttributes.PathSegList).PathText);
                    }
                    if(_transform != null && _transform.AnimVal.NumberOfItems > 0)
                    {
                        Matrix mat=((SvgTransformList)_transform.AnimVal).TotalMatrix.ToMatrix();
                        // An identity transform is not written, and any other is written as
                        // matrix(a,b,c,d,e,f); a uniform scale of 2, for example, gives
                        // matrix(2,0,0,2,0,0).
                        if(!mat.IsIdentity)
                        {
                            float[] elements = mat.Elements;
                            pathEl.SetAttribute("transform", "matrix(" 
                                + elements[0].ToString(numberStringFormat) + "," 
                                + elements[1].ToString(numberStringFormat) + "," 
                                + elements[2].ToString(numberStringFormat) + ","
                                + elements[3].ToString(numberStringFormat) + "," 
                                + elements[4].ToString(numberStringFormat) + "," 
                                + elements[5].ToString(numberStringFormat) + ")");
                        }
                    }
                }

                doc.Static = false;				
            }
        }

		
		#region ISharpMarkerHost

        public PointF[] MarkerPositions
		{
			get
			{
                // Marker positions come from the segment list's points, and a list of any other
                // type gives an empty array.
                if(_pathAttributes.PathSegList is SvgPathSegList)
					return ((SvgPathSegList)_pathAttributes.PathSegList).Points;
				return new PointF[0];
			}
		}

		public float GetStartAngle(int index)
		{
			// The angle for a marker index is delegated to the segment list.
			return(_pathAttributes.PathSegList as SvgPathSegList).GetStartAngle(index);
		}

		public float GetEndAngle(int index)
		{
			return(_pathAttributes.PathSegList as SvgPathSegList).GetEndAngle(index);
		}

        #endregion
		#endregion
	}
}
