/*
 * Holds a line segment's two endpoints, builds a cached one-segment GDI+ path from them, and
 * exposes those endpoints as marker positions. Values come from attribute strings or from an SVG
 * line element. From the element, marker-start, marker-mid and marker-end are also resolved into
 * marker nodes. UpdateDomElement writes the values back into a DOM line element. The cached path
 * is built under _lockObject, handed out as clones and dropped by Invalidate.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Xml.Serialization;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes.Interfaces;
using Valvavel.Core.Presentation.VectorGraphics.Text;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.Shapes
{
    /// <summary>
    /// Besides drawing, the class serves as a marker host, reporting where markers sit on the
    /// segment and at which angle.
    /// </summary>
    [Serializable]
    public class SvgLine : GDIPathGraphicsNode, ISharpMarkerHost
    {
        private LineAttributes _lineAttributes;
        /// <summary>
        /// The cached segment path is excluded from serialization, so it is null after
        /// deserialization until GetGraphicsPath rebuilds it.
        /// </summary>
        [NonSerialized]
        private GraphicsPath _gp;
        private ISvgAnimatedTransformList _transform;

        public SvgLine(string nodeType) : base(nodeType)
        {
            _lineAttributes = new LineAttributes();
            _lineAttributes.Changed += SvgAttributes_Changed;
            _gp = null;
        }
        protected override IDrawingAttribute GetDrawingAttribute()
        {
            return _lineAttributes;
        }
        protected override IGraphicsAttribute GetGraphicsAttribute()
        {
            return _lineAttributes;
        }
        /// <summary>
        /// Any endpoint coordinate, the stroke or its width can change the bounding rectangle, so
        /// these names invalidate it and all other names are ignored.
        /// </summary>
        protected virtual void SvgAttributes_Changed(object sender, SvgAttributeChangedEventArgs e)
        {
            switch (e.AttributeName)
            {
                case "X1":
                case "Y1":
                case "X2":
                case "Y2":
                case "Stroke":
                case "StrokeWidth":
                    InvalidateBoundingRect();
                    break;
            }
        }

        #region Properties
        public LineAttributes Attributes { get { return _lineAttributes; } }

        public ISvgAnimatedTransformList TransformAttribute
        {
            get { return _transform; }
            // The setter also invalidates the cached transformation matrix, so later rendering
            // uses the new list.
            set
            {
                _transform = value;
                InvalidateCTMTransformMatrix();
            }
        }
        #endregion
        /// <summary>
        /// Returns the identity when no list is set, and otherwise the list's total matrix; for
        /// example, rotate(90) gives roughly A=0, B=1, C=-1, D=0, E=0, F=0.
        /// </summary>
        public override Matrix GetTransform()
        {
            Matrix tMatrix = new Matrix();
            if (_transform != null)
            {
                SvgMatrix m = ((SvgTransformList)_transform.AnimVal).TotalMatrix;
                tMatrix = new Matrix(m.A, m.B, m.C, m.D, m.E, m.F);
            }
            return tMatrix;
        }

        /// <summary>
        /// Coordinate names are lowercase as in SVG markup; transform goes through
        /// TransformAttribute so the matrix cache is refreshed, and other names go to the base
        /// class.
        /// </summary>
        public override void SetAttribute(string attName, string attValue)
        {
            switch (attName)
            {
                case "x1":
                    _lineAttributes.X1 = StringUtil.GetFloatValue(attValue, 0f);
                    break;
                case "x2":
                    _lineAttributes.X2 = StringUtil.GetFloatValue(attValue, 0f);
                    break;
                case "y1":
                    _lineAttributes.Y1 = StringUtil.GetFloatValue(attValue, 0f);
                    break;
                case "y2":
                    _lineAttributes.Y2 = StringUtil.GetFloatValue(attValue, 0f);
                    break;
                case "transform":
                    TransformAttribute = new SvgAnimatedTransformList(attValue);
                    break;
                default:
                    base.SetAttribute(attName, attValue);
                    break;
            }

        }

        /// <summary>
        /// Endpoints are parsed as plain floats and always overwritten, and the transform list is
        /// taken from the element's transform attribute before the path is rebuilt.
        /// </summary>
        public override void SetAttributesFromDom<T>(T svgEl)
        {
            SvgLineElement lineEl = svgEl as SvgLineElement;
            if (lineEl != null)
            {
                _lineAttributes.X1 = StringUtil.GetFloatValue(lineEl.GetPropertyValue("x1"), 0f);
                _lineAttributes.X2 = StringUtil.GetFloatValue(lineEl.GetPropertyValue("x2"), 0f);
                _lineAttributes.Y1 = StringUtil.GetFloatValue(lineEl.GetPropertyValue("y1"), 0f);
                _lineAttributes.Y2 = StringUtil.GetFloatValue(lineEl.GetPropertyValue("y2"), 0f);
                _transform = new SvgAnimatedTransformList(lineEl.GetAttribute("transform"));
                // Invalidate and then GetGraphicsPath rebuild _gp from the new endpoints so
                // AttributeReader gets the current segment; the returned clone is disposed at
                // once.
                Invalidate();
                GetGraphicsPath().Dispose();
                _lineAttributes = (LineAttributes)AttributeReader.GetAttributes(_lineAttributes, lineEl, _gp);
                // Markers are assigned after AttributeReader because they are stored on the
                // attribute object it returns; each is resolved through GdiSvgPaint, and its
                // PaintServer is cast to a marker node.
                _lineAttributes.MarkerStart = (SvgMarkerGraphicsNode)new GdiSvgPaint(lineEl, "marker-start", _lineAttributes).PaintServer;
                _lineAttributes.MarkerMid = (SvgMarkerGraphicsNode)new GdiSvgPaint(lineEl, "marker-mid", _lineAttributes).PaintServer;
                _lineAttributes.MarkerEnd = (SvgMarkerGraphicsNode)new GdiSvgPaint(lineEl, "marker-end", _lineAttributes).PaintServer;
            }
        }

        /// <summary>
        /// A single AddLine call gives a one-segment open path; callers get a clone they must
        /// dispose, while the cache stays with this node.
        /// </summary>
        public override GraphicsPath GetGraphicsPath()
        {
            lock (_lockObject)
            {
                if ((_gp == null))
                {
                    _gp = new GraphicsPath();
                    _gp.AddLine(_lineAttributes.X1,
                                _lineAttributes.Y1,
                                _lineAttributes.X2,
                                _lineAttributes.Y2);
                }
                return _gp.Clone() as GraphicsPath;
            }
        }

        public override void Invalidate()
        {
            lock (_lockObject)
            {
                if ((_gp != null))
                {
                    _gp.Dispose();
                    _gp = null;
                }
            }
            InvalidateBoundingRect();
        }

        /// <summary>
        /// Creates a DOM line and appends it under pNode when this node has none, then writes the
        /// drawing attributes, endpoints and transform while the document is held static.
        /// </summary>
        public override void UpdateDomElement(ISvgElement pNode)
        {
            SvgElement parentEl = pNode as SvgElement;
            if (parentEl == null) return;
            SvgDocument doc = parentEl.OwnerDocument;
            doc.Static = true;
            if (DomNode == null)
            {
                SvgLineElement lineEl = new SvgLineElement(string.Empty, "line", NameSpace, doc);
                DomNode = lineEl;
                parentEl.AppendChild(lineEl);
            }
            SvgLineElement line = DomNode as SvgLineElement;
            if (line != null)
            {
                // The en-US format with '.' keeps 0.5 as "0.5" under any current culture.
                NumberFormatInfo numformat = new CultureInfo("en-US", false).NumberFormat;
                numformat.NumberDecimalSeparator = ".";
                AttributeWriter.UpdateDOMDrawingAttributes(_lineAttributes, line);
                // float.MaxValue is treated as unset, and coordinates with that value are not
                // written.
                if (_lineAttributes.X1 != float.MaxValue)
                {
                    line.SetAttribute("x1", _lineAttributes.X1.ToString(numformat));
                }
                if (_lineAttributes.X2 != float.MaxValue)
                {
                    line.SetAttribute("x2", _lineAttributes.X2.ToString(numformat));
                }

                if (_lineAttributes.Y1 != float.MaxValue)
                {
                    line.SetAttribute("y1", _lineAttributes.Y1.ToString(numformat));
                }

                if (_lineAttributes.Y2 != float.MaxValue)
                {
                    line.SetAttribute("y2", _lineAttributes.Y2.ToString(numformat));
                }

                // A transform is written only when the list has items and its total is not the
                // identity; for example, translate(5,0) becomes matrix(1,0,0,1,5,0).
                if (_transform != null && _transform.AnimVal.NumberOfItems > 0)
                {
                    Matrix mt = ((SvgTransformList)_transform.AnimVal).TotalMatrix.ToMatrix();
                    if (!mt.IsIdentity)
                    {
                        float[] elements = mt.Elements;
                        line.SetAttribute("transform",
                                              "matrix(" + elements[0].ToString(numformat) + "," + elements[1].ToString(numformat) +
                                              "," + elements[2].ToString(numformat) + "," + elements[3].ToString(numformat) +
                                              "," + elements[4].ToString(numformat) + "," + elements[5].ToString(numformat) + ")");
                    }
                }
            }
            doc.Static = false;
        }
        #region ISharpMarkerHost Member

        /// <summary>
        /// Returns two points, start then end, in a new array on each read, so changing the array
        /// does not change the endpoints.
        /// </summary>
        public PointF[] MarkerPositions
        {
            get
            {
                return new[]{new PointF(_lineAttributes.X1, _lineAttributes.Y1), new PointF(_lineAttributes.X2, _lineAttributes.Y2)};
            }
        }

        /// <summary>
        /// Every index gets a start angle of 0, whatever the segment's direction.
        /// </summary>
        public float GetStartAngle(int index)
        {
            return 0F;
        }

        /// <summary>
        /// As with the start angle, 0 is returned for every index.
        /// </summary>
        public float GetEndAngle(int index)
        {
            return 0F;
        }

        #endregion
    }
}
