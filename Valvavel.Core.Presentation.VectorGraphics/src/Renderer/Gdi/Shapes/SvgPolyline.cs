/*
 * Draws an SVG polyline through GDI+. Points and transform arrive one at a time through
 * SetAttribute or all at once from a DOM element through SetAttributesFromDom. GetGraphicsPath
 * builds the path from the points on demand, keeps it until Invalidate disposes it, and hands each
 * caller a clone. UpdateDomElement writes the points and any non-identity transform back to a
 * polyline element. The marker members expose the points and the direction from each point to the
 * next.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Text;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes.Interfaces;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.Shapes
{
    /// <summary>
    /// Standard: http://www.w3.org/TR/SVG/shapes.html#PolylineElement
    /// </summary>
    [Serializable()]
    public class SvgPolyline : GDIPathGraphicsNode, ISharpMarkerHost
    {
        #region Private Variables

        /// <summary>
        /// Source of both GetDrawingAttribute and GetGraphicsAttribute, and of the points, fill
        /// rule and markers.
        /// </summary>
        private PolylineAttributes _polylineAttributes;
        /// <summary>
        /// Not serialized, so after deserialization it is null and GetGraphicsPath rebuilds it on
        /// the next request.
        /// </summary>
        [NonSerialized()] private GraphicsPath _gp;
        private ISvgAnimatedTransformList _transform;

        #endregion

        #region Constructors

        public SvgPolyline(string nodeType): base(nodeType)
        {
            _polylineAttributes = new PolylineAttributes();
            _gp = null;
        }

        #endregion

        #region Properties

        protected override IDrawingAttribute GetDrawingAttribute()
        {
            return _polylineAttributes;
        }

        protected override IGraphicsAttribute GetGraphicsAttribute()
        {
            return _polylineAttributes;
        }

        public PolylineAttributes Attributes
        {
            get { return _polylineAttributes; }
        }

        public ISvgAnimatedTransformList TransformAttribute
        {
            get { return _transform; }
            set
            {
                _transform = value;
                InvalidateCTMTransformMatrix();
            }
        }

        #endregion

        #region IGraphicsNode Members

        public override Matrix GetTransform()
        {
            // With no transform the identity matrix is returned; otherwise the six values of the
            // list's total matrix fill a GDI+ Matrix in A to F order.
            Matrix mx = new Matrix();
            if (_transform != null)
            {
                SvgMatrix svgMx = ((SvgTransformList)_transform.AnimVal).TotalMatrix;
                mx = new Matrix(svgMx.A, svgMx.B, svgMx.C, svgMx.D, svgMx.E, svgMx.F);
            }
            return mx;
        }

        #endregion

        #region  ISvgAttributable Members

        public override void SetAttribute(string attName, string attValue)
        {
            switch (attName)
            {
                case "points":
                    _polylineAttributes.Points = new SvgPointList(attValue);
                    break;
                case "transform":
                    // Goes through the property so that InvalidateCTMTransformMatrix runs as well.
                    TransformAttribute = new SvgAnimatedTransformList(attValue);
                    break;
                default:
                    base.SetAttribute(attName, attValue);
                    break;
            }
        }

        public override void SetAttributesFromDom<T>(T svgEl)
        {
            // Elements that are not polyline elements are ignored and nothing changes.
            SvgPolylineElement el = svgEl as SvgPolylineElement;
            if (el != null)
            {
                _polylineAttributes.Points = new SvgPointList(el.GetPropertyValue("points"));
                
                // Clearing the cache and then requesting a path, whose clone is disposed at once,
                // leaves a fresh _gp built from the new points; AttributeReader receives that path
                // below.
                Invalidate();
                GetGraphicsPath().Dispose();

                // The object AttributeReader returns replaces the field, so the marker assignments
                // below go to that object.
                _polylineAttributes = (PolylineAttributes)AttributeReader.GetAttributes(
                    _polylineAttributes, el, _gp);

                // Written straight to the field, so the TransformAttribute setter and its
                // InvalidateCTMTransformMatrix call are not used here.
                _transform = new SvgAnimatedTransformList(el.GetAttribute("transform"));

                // Each marker takes the paint server found for its property. A null server leaves
                // the marker null, and a server of another type makes the cast throw.
                _polylineAttributes.MarkerStart = (SvgMarkerGraphicsNode)
                    new GdiSvgPaint(el, "marker-start", _polylineAttributes).PaintServer;
                _polylineAttributes.MarkerMid = (SvgMarkerGraphicsNode)
                    new GdiSvgPaint(el, "marker-mid", _polylineAttributes).PaintServer;
                _polylineAttributes.MarkerEnd = (SvgMarkerGraphicsNode)
                    new GdiSvgPaint(el, "marker-end", _polylineAttributes).PaintServer;
            }
        }

        #endregion

        #region ISvgNode Members

        public override GraphicsPath GetGraphicsPath()
        {
            GraphicsPath gp;
            // _lockObject keeps building, cloning and Invalidate's dispose of the cached path from
            // overlapping.
            lock (_lockObject)
            {
                if (_gp == null)
                {
                    _gp = new GraphicsPath();
                    ISvgPointList pts = _polylineAttributes.Points;

                    //for polyline, the number of items in pts in the iterator
                    // will be used for the points to draw.
                    ulong numItems = pts.NumberOfItems;
                    // -1 means no closing point is added; otherwise it is the first array index
                    // that repeats point 0.
                    int closingIndexPos = -1;
                    // We need at least 2 points for drawing.
                    if (numItems > 1)
                    {
                        // Example: points (0,0) and (10,0) give closingIndexPos 2 and numItems 3,
                        // so the array becomes (0,0), (10,0), (0,0).
                        if (numItems <= 2)
                        {
                            // We only need 2 points for drawing but we need to create a polyline 
                            // where the two ends are joined so thay can also be miter joined.
                            closingIndexPos = (int)numItems;
                            numItems++;
                        }

                        PointF[] points = new PointF[numItems];

                        // Lists of three or more points are copied in order with no closing point,
                        // so the figure stays open.
                        for (uint i = 0; i < numItems; i++)
                        {
                            if (i >= closingIndexPos && closingIndexPos >= 0)
                            {
                                // Close the polyline
                                points[i] = new PointF(pts.GetItem(0).X, pts.GetItem(0).Y);
                            }
                            else
                            {
                                points[i] = new PointF(pts.GetItem(i).X, pts.GetItem(i).Y);
                            }
                        }
                        // Use AddLines instead of AddPolygon because we don’t want AddPolygon to automatically close the figure.
                        _gp.AddLines(points);
                        // The fill rule is read only when the path is built, so a later change to
                        // it needs Invalidate before it shows.
                        _gp.FillMode = _polylineAttributes.FillRule;
                    }
                }
                    // With fewer than two points the path is empty and keeps its default FillMode.
                    // A clone is still returned, and the caller owns and disposes it.
                    gp = _gp.Clone() as GraphicsPath;
            }
            return gp;
        }

        public override void Invalidate()
        {
            lock (_lockObject)
            {
                if (_gp != null)
                {
                    _gp.Dispose();
                    _gp = null;
                }
            }
            InvalidateBoundingRect();
        }

        public override void UpdateDomElement(ISvgElement pNode)
        {
            SvgElement el = pNode as SvgElement;
            if (el == null) return;
            SvgDocument doc = el.OwnerDocument;
            doc.Static = true;
            // A polyline element is created and appended to the given parent only on the first
            // update; later updates rewrite the same DomNode.
            if (DomNode == null)
            {
                DomNode = new SvgPolylineElement(string.Empty, "polyline", NameSpace, doc);
                el.AppendChild((System.Xml.XmlNode)DomNode);
            }
            SvgPolylineElement pln = DomNode as SvgPolylineElement;
            if (pln != null)
            {
                // en-US with user overrides off and "." as the decimal separator, so the output
                // does not depend on the machine's culture.
                NumberFormatInfo nmbFrmt = new CultureInfo("en-US", false).NumberFormat;
                nmbFrmt.NumberDecimalSeparator = ".";

                AttributeWriter.UpdateDOMDrawingAttributes(_polylineAttributes, pln);

                // With no points, any points attribute already on the element is left as it was.
                if (_polylineAttributes.Points.NumberOfItems > 0)
                {
                    uint itemCount = _polylineAttributes.Points.NumberOfItems;
                    StringBuilder bld = new StringBuilder();
                    for (uint i = 0; i < itemCount; i++)
                    {
                        // Pairs and coordinates are both comma-separated: (1,2) and (3.5,4) give
                        // "1,2,3.5,4".
                        if (i > 0) bld.Append(",");
                        bld.Append(_polylineAttributes.Points.GetItem(i).X.ToString(nmbFrmt));
                        bld.Append(",");
                        bld.Append(_polylineAttributes.Points.GetItem(i).Y.ToString(nmbFrmt));
                    }
                    pln.SetAttribute("points", bld.ToString());
                }
                // Written only when the list has items and its total matrix is not the identity,
                // as matrix(a,b,c,d,e,f) from Matrix.Elements; otherwise an existing transform
                // attribute is left unchanged.
                if (_transform != null && _transform.AnimVal.NumberOfItems > 0)
                {
                    Matrix mx = ((SvgTransformList)_transform.AnimVal).TotalMatrix.ToMatrix();
                    if (!mx.IsIdentity)
                    {
                        float[] mxElms = mx.Elements;
                        pln.SetAttribute("transform", "matrix(" + mxElms[0].ToString(nmbFrmt) + "," +
                                                            mxElms[1].ToString(nmbFrmt) + "," +
                                                            mxElms[2].ToString(nmbFrmt) + "," +
                                                            mxElms[3].ToString(nmbFrmt) + "," +
                                                            mxElms[4].ToString(nmbFrmt) + "," +
                                                            mxElms[5].ToString(nmbFrmt) + ")");
                    }
                }
            }
            doc.Static = false;
        }

        #endregion

        #region ISharpMarkerHost Members

        public virtual PointF[] MarkerPositions
        {
            get
            {
                // A new array is built on each read, one position per point in list order.
                PointF[] ret = new PointF[_polylineAttributes.Points.NumberOfItems];
                for (uint i = 0; i < _polylineAttributes.Points.NumberOfItems;i++ )
                {
                    ISvgPoint pt = _polylineAttributes.Points.GetItem(i);
                    ret[i] = new PointF((float)pt.X, (float)pt.Y);
                }
                return ret;
            }
        }

        /// <summary>
        /// Called when this element works as a marker. Returns the Angle the canvas
        /// should be rotated when drawing the <paramref name="index"/>-th marker.
        /// </summary>
        /// <param name="index">The marker index to return the angle for.</param>
        /// <returns>The rotation angle.</returns>
        public float GetStartAngle(int index)
        {
            index--; // virtual marker starts at 1 here
            PointF[] positions = MarkerPositions;

            // Indexes at or past the last point return 0, as there is no following position to
            // read.
            if (index >= positions.Length - 1)
                return 0f;

            PointF cur = positions[index];
            PointF next = positions[index + 1];

            float deltaX = next.X - cur.X;

            // Atan2 of the step to the next point gives degrees in (-180, 180]; subtracting 90
            // makes a step along +Y give 0. Example: (0,0) to (0,10) gives 90 - 90 = 0, and (0,0)
            // to (10,0) gives 0 - 90 = -90.
            float result = (float)(Math.Atan2(next.Y - cur.Y, deltaX)
                * (180 / Math.PI)) - (float)90;

            // The value is already within (-270, 90], so % 360 leaves it unchanged, and C#'s %
            // keeps negative results negative.
            return (result % (float)360);
        }

        /// <summary>
        /// Called when this element works as a marker. Returns the Angle the canvas
        /// should be rotated when drawing the <paramref name="index"/>-th markers
        /// end tangent.
        /// </summary>
        /// <param name="index">The marker index to return the angle for.</param>
        /// <returns>The rotation angle.</returns>
        public float GetEndAngle(int index)
        {
            // Points the opposite way: a start angle of -90 gives 90, 90 gives 270, and an index
            // that returns 0 from GetStartAngle gives 180.
            return (GetStartAngle(index) + 180) % 360;
        }

        #endregion
    }
}
