/*
 * Turns an SVG polygon's point list into a closed GDI+ GraphicsPath and writes the points and
 * transform back to the SVG DOM. Points arrive through SetAttribute or SetAttributesFromDom.
 * GetGraphicsPath builds the path lazily under the shared lock and keeps it until Invalidate
 * disposes it, returning a clone on each call. Fewer than two points give an empty path, and two
 * points are padded by repeating the first. For markers, MarkerPositions copies the points, and
 * GetStartAngle and GetEndAngle derive directions from consecutive points.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml;
using System.Text;
using System.Globalization;

using Valvavel.Core.Presentation.VectorGraphics;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.Shapes
{
	[Serializable()]
	public class SvgPolygon : GDIPathGraphicsNode, ISharpMarkerHost
	{
		PolygonAttributes _polygonAttributes = null;
        /// <summary>
        /// Cached geometry where null means it must be built; it is not serialised, so it is
        /// rebuilt after deserialisation.
        /// </summary>
        [NonSerialized]
        GraphicsPath _gp = null;
		/// <summary>
		/// Read by GetTransform, which treats null as the identity matrix.
		/// </summary>
		ISvgAnimatedTransformList _transform;

		public SvgPolygon(string nodeType):base(nodeType)
		{
            _polygonAttributes = new PolygonAttributes();
			// Changes made on the attribute object to the points or stroke then reset the cached
			// bounding rectangle.
			_polygonAttributes.Changed += SvgAttributes_Changed;
		}

		#region GraphicsNode Implementation

        protected override Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes.Interfaces.IDrawingAttribute GetDrawingAttribute()
        {
            return _polygonAttributes;
        }

        protected override Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes.Interfaces.IGraphicsAttribute GetGraphicsAttribute()
        {
            return _polygonAttributes;
        }

        protected virtual void SvgAttributes_Changed(object sender, Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes.Interfaces.SvgAttributeChangedEventArgs e)
        {
            // Any other attribute name leaves the bounding rectangle untouched.
            switch(e.AttributeName)
            {
                case "Points":
                case "Stroke":
                case "StrokeWidth":
                    {
                        this.InvalidateBoundingRect();
                        break;
                    }
            }
        }

        #endregion


        #region SVGPolygon Implementation

        public PolygonAttributes Attributes
		{
			get
			{
				return _polygonAttributes;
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
				// AnimVal is cast to the concrete SvgTransformList to read TotalMatrix, whose
				// components are copied in a, b, c, d, e, f order.
				SvgMatrix transformedMatrix = ((SvgTransformList)_transform.AnimVal).TotalMatrix;
				mat = new Matrix(transformedMatrix.A, transformedMatrix.B, transformedMatrix.C, transformedMatrix.D, transformedMatrix.E, transformedMatrix.F);
			}
			return mat;
		}

        public override void SetAttribute(string attName, string attValue)
		{
			switch(attName)
			{
				case "points":
				{
					_polygonAttributes.Points=new SvgPointList(attValue);
					break;
				}
				case "transform":
				{
					// Assigned through the property so the CTM cache is reset.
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
            if (svgEl is SvgPolygonElement svgPoly)
            {
                _polygonAttributes.Points = new SvgPointList(svgPoly.GetPropertyValue("points"));
                Invalidate();
                // Building and discarding one clone fills _gp before it is handed to
                // AttributeReader below.
                GetGraphicsPath().Dispose();
                
                // The reader's result replaces the attributes object and is cast back to
                // PolygonAttributes.
                _polygonAttributes = (PolygonAttributes)AttributeReader.GetAttributes(_polygonAttributes, svgPoly, _gp);
                _transform = new SvgAnimatedTransformList(svgPoly.GetAttribute("transform"));
                // Each marker property is resolved as a paint server on the element and cast to a
                // marker node.
                _polygonAttributes.MarkerStart = (SvgMarkerGraphicsNode)new GdiSvgPaint(svgPoly, "marker-start", _polygonAttributes).PaintServer;
                _polygonAttributes.MarkerMid = (SvgMarkerGraphicsNode)new GdiSvgPaint(svgPoly, "marker-mid", _polygonAttributes).PaintServer;
                _polygonAttributes.MarkerEnd = (SvgMarkerGraphicsNode)new GdiSvgPaint(svgPoly, "marker-end", _polygonAttributes).PaintServer;
            }
        }
		
		public override GraphicsPath GetGraphicsPath()
		{
			lock(_lockObject)
			{
				if(_gp == null)
				{
					_gp = new GraphicsPath();
				
					ISvgPointList pts = _polygonAttributes.Points;
					uint size = pts.NumberOfItems;
					int lastItem = -1;
					// With zero or one point, the cached path stays empty and a clone of it is
					// returned.
					if(size <= 1)
					{
						return _gp.Clone() as GraphicsPath;
					}
					else if(size == 2)
					{
						// Two points get a third slot that repeats the first, so (0,0),(10,0)
						// becomes (0,0),(10,0),(0,0).
						lastItem = (int)size;
						size ++;
					}
					PointF[] pf = new PointF[size];
					for(uint i=0; i<size; i++)
					{
						// Only slots from lastItem onwards copy point 0; lastItem stays -1 for
						// three or more points, so each slot then copies its own point.
						if(i>=lastItem && lastItem >= 0)
						{
							pf[i] = new PointF(pts.GetItem(0).X, pts.GetItem(0).Y);
						}
						else
						{
							pf[i] = new PointF(pts.GetItem(i).X , pts.GetItem(i).Y);
						}
					}

					// AddPolygon adds a closed figure, so the last point joins back to the first.
					_gp.AddPolygon(pf);

					// The fill rule is fixed when the path is built, and a cached path keeps the
					// rule it was built with.
					_gp.FillMode=_polygonAttributes.FillRule;
				}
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

                SvgPolygonElement polyEl;
                // With no DOM node yet, a new polygon element is created, recorded as DomNode and
                // appended to the parent.
                if (this.DomNode == null)
                {
                    polyEl = new SvgPolygonElement(string.Empty, "polygon", NameSpace, doc);
                    DomNode = polyEl;
                    parentNode.AppendChild(polyEl);
                }

                if (DomNode as SvgPolygonElement != null)
                {
                    polyEl = (SvgPolygonElement) DomNode;
                
                    // An en-US format with '.' as the decimal separator writes 1.5 as "1.5"
                    // whatever the current culture.
                    System.Globalization.NumberFormatInfo numberStringFormat = new System.Globalization.CultureInfo("en-US", false).NumberFormat;
                    
                    numberStringFormat.NumberDecimalSeparator = ".";

                    AttributeWriter.UpdateDOMDrawingAttributes(_polygonAttributes, polyEl);

                    // Every coordinate is comma-separated, x then y for each point, so
                    // (0,0),(10,5.5) is written as "0,0,10,5.5"; an empty list leaves the points
                    // attribute untouched.
                    if(_polygonAttributes.Points.NumberOfItems > 0)
                    {
                        uint items=_polygonAttributes.Points.NumberOfItems;
                        StringBuilder sb=new StringBuilder();
                        for(uint index =0; index < items; index++)
                        {
                            if(index > 0)
                                sb.Append(",");
                            sb.Append(_polygonAttributes.Points.GetItem(index).X.ToString(numberStringFormat));
                            sb.Append(",");
                            sb.Append(_polygonAttributes.Points.GetItem(index).Y.ToString(numberStringFormat));
                        }
                        polyEl.SetAttribute("points", sb.ToString());
                    }
                    if(_transform != null && _transform.AnimVal.NumberOfItems > 0)
                    {
                        Matrix mat=((SvgTransformList)_transform.AnimVal).TotalMatrix.ToMatrix();
                        // An identity transform is not written, and any other is written as
                        // matrix(a,b,c,d,e,f).
                        if(!mat.IsIdentity)
                        {
                            float[] elements = mat.Elements;
                            polyEl.SetAttribute("transform", "matrix(" 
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
		
		/// <summary>
		/// Builds a new array on every read, copying each point, so callers may change it without
		/// touching the attributes.
		/// </summary>
		public virtual PointF[] MarkerPositions
		{
			get
			{
				PointF[] pts = new PointF[_polygonAttributes.Points.NumberOfItems];
                for (uint index = 0; index < _polygonAttributes.Points.NumberOfItems; index++)
		        {
                    ISvgPoint p = _polygonAttributes.Points.GetItem(index);
                    pts[index] = new PointF(p.X, p.Y);
		        }
				
				return pts;
			}
		}

		public float GetStartAngle(int index)
		{
			// The index is decremented first, so index n measures the direction from point n-1 to
			// point n.
			index--;
			PointF[] pts=this.MarkerPositions;
			// An index at or past the last point returns 0, as there is no following point.
			if(index + 1 > pts.Length - 1)
			{
				return 0.0F;
			}
            PointF previous = pts[index];
            PointF next = pts[index + 1];
            float dx = next.X - previous.X;
            float dy = next.Y - previous.Y;
            // Atan2 gives a direction in (-180,180] degrees, and subtracting 90 puts it in
            // (-270,90], which % 360 leaves unchanged. From (0,0) to (0,10), atan2(10,0) is 90
            // degrees, which gives 0; from (0,0) to (10,0) the result is -90.
            return(((float)(Math.Atan2(dy, dx) * 180d / Math.PI) - 90) % 360);
		}


		public float GetEndAngle(int index)
		{
			// Adds a half turn to the start angle, so -90 becomes 90, and start angles in
			// (-270,90] give results in (-90,270].
			return((GetStartAngle(index) + 180) % 360);
		}
		
		#endregion
		#endregion
	}
}
