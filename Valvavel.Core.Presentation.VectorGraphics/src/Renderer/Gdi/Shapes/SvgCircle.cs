/*
 * Keeps a circle's centre and radius in a CircleAttributes object and turns them into a GDI+
 * ellipse path. Values are loaded either from attribute strings or from an SVG circle element, and
 * are written back into a DOM circle element. GetGraphicsPath builds the path lazily under
 * _lockObject, caches it in _gp and hands out only clones, while Invalidate disposes the cache so
 * the next call rebuilds it. The optional transform list feeds both GetTransform and the matrix
 * text written to the DOM.
 */
using System;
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
    /// The cached path is marked NonSerialized, so after deserialization it is null and
    /// GetGraphicsPath rebuilds it on first use.
    /// </summary>
    [Serializable]
    public class SvgCircle : GDIPathGraphicsNode
    {
        private CircleAttributes _circleAttributes;
        [NonSerialized]
        private GraphicsPath _gp;
        private ISvgAnimatedTransformList _transform;
        public SvgCircle(string nodeType) : base(nodeType)
        {
            _circleAttributes = new CircleAttributes();
            _circleAttributes.Changed += SvgAttributes_Changed;
            _gp = null;
        }

        protected override IDrawingAttribute GetDrawingAttribute()
        {
            return _circleAttributes;
        }
        protected override IGraphicsAttribute GetGraphicsAttribute()
        {
            return _circleAttributes;
        }

        /// <summary>
        /// Centre, radius, stroke and stroke width all affect the bounding rectangle, so a change
        /// to any of them invalidates it; any other attribute name leaves it untouched.
        /// </summary>
        protected virtual void SvgAttributes_Changed(object sender, SvgAttributeChangedEventArgs e)
        {
            switch (e.AttributeName)
            {
                case "R":
                case "Cx":
                case "Cy":
                case "Stroke":
                case "StrokeWidth":
                    InvalidateBoundingRect();
                    break;
            }
        }

        #region Properties
        public CircleAttributes Attributes { get { return _circleAttributes; } }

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
        /// <summary>
        /// Builds a GDI+ Matrix from the six entries of the list's total matrix, so a list holding
        /// translate(10,20) gives A=1, B=0, C=0, D=1, E=10, F=20; with no list the result is the
        /// identity.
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
        /// Maps the lowercase SVG names onto the typed attributes, parsing each through
        /// StringUtil.GetFloatValue with 0f as its second argument; transform goes through the
        /// property setter, and unknown names fall through to the base class.
        /// </summary>
        public override void SetAttribute(string attName, string attValue)
        {
            switch (attName)
            {
                case "cx":
                    _circleAttributes.Cx = StringUtil.GetFloatValue(attValue, 0f);
                    break;
                case "cy":
                    _circleAttributes.Cy = StringUtil.GetFloatValue(attValue, 0f);
                    break;
                case "r":
                    _circleAttributes.R = StringUtil.GetFloatValue(attValue, 0f);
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
        /// Reads cx, cy and r through SvgLength, which receives the element, the name and a
        /// direction, and stores its Value as a float; an argument that is not an SvgCircleElement
        /// leaves the node unchanged.
        /// </summary>
        public override void SetAttributesFromDom<T>(T svgEl)
        {
            SvgCircleElement circleEl = svgEl as SvgCircleElement;
            if (circleEl != null)
            {
                string cValue = circleEl.GetPropertyValue("cx");
                SvgLength l;
                // An empty or missing property keeps the previous value rather than resetting it.
                if (!string.IsNullOrEmpty(cValue))
                {
                    l = new SvgLength(circleEl, "cx", SvgLengthDirection.Horizontal, cValue);
                    _circleAttributes.Cx = (float)l.Value;
                }
                cValue = circleEl.GetPropertyValue("cy");
                if (!string.IsNullOrEmpty(cValue))
                {
                    l = new SvgLength(circleEl, "cy", SvgLengthDirection.Vertical, cValue);
                    _circleAttributes.Cy = (float)l.Value;
                }
                cValue = circleEl.GetPropertyValue("r");
                if (!string.IsNullOrEmpty(cValue))
                {
                    l = new SvgLength(circleEl, "r", SvgLengthDirection.Vertical, cValue);
                    _circleAttributes.R = (float)l.Value;
                }
                // Invalidate drops the old cache, and the following GetGraphicsPath call rebuilds
                // _gp from the new centre and radius so AttributeReader receives the current path;
                // the returned clone is not needed and is disposed at once.
                Invalidate();
                GetGraphicsPath().Dispose();
                _circleAttributes = (CircleAttributes)AttributeReader.GetAttributes(_circleAttributes, circleEl, _gp);
                _transform = new SvgAnimatedTransformList(circleEl.GetAttribute("transform"));
            }
        }

        /// <summary>
        /// Holding _lockObject keeps the build-and-clone step from overlapping with the dispose in
        /// Invalidate.
        /// </summary>
        public override GraphicsPath GetGraphicsPath()
        {
            lock (_lockObject)
            {
                if ((_gp == null))
                {
                    _gp = new GraphicsPath();
                    // AddEllipse takes the bounding box, so a circle centred at (10, 10) with
                    // radius 5 becomes the rectangle x=5, y=5, width=10, height=10.
                    _gp.AddEllipse(_circleAttributes.Cx - _circleAttributes.R, _circleAttributes.Cy - _circleAttributes.R, _circleAttributes.R * 2, _circleAttributes.R * 2);
                }
                // Callers own and must dispose the returned clone, while the cached _gp stays
                // owned by this node.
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
        /// Writes this node's state into its DOM circle, creating one and appending it under pNode
        /// when the node has none yet; a pNode that is not an SvgElement returns before anything
        /// changes.
        /// </summary>
        public override void UpdateDomElement(ISvgElement pNode)
        {
            SvgElement parentEl = pNode as SvgElement;
            if (parentEl == null) return;
            SvgDocument doc = parentEl.OwnerDocument;
            // The owner document is held static while the attributes are written, and is set back
            // to false at the end.
            doc.Static = true;
            if (DomNode == null)
            {
                SvgCircleElement circEl = new SvgCircleElement(string.Empty, "circle", NameSpace, doc);
                DomNode = circEl;
                parentEl.AppendChild(circEl);
            }
            SvgCircleElement circle = DomNode as SvgCircleElement;
            if (circle != null)
            {
                // An en-US format with '.' as separator writes 2.5 as "2.5" whatever the current
                // culture.
                NumberFormatInfo numformat = new CultureInfo("en-US", false).NumberFormat;
                numformat.NumberDecimalSeparator = ".";
                AttributeWriter.UpdateDOMDrawingAttributes(_circleAttributes, circle);
                // float.MaxValue marks a value as unset, so that value is not written to the
                // element.
                if (_circleAttributes.R != float.MaxValue)
                {
                    circle.SetAttribute("r", _circleAttributes.R.ToString(numformat));
                }
                if (_circleAttributes.Cx != float.MaxValue)
                {
                    circle.SetAttribute("cx", _circleAttributes.Cx.ToString(numformat));
                }

                if (_circleAttributes.Cy != float.MaxValue)
                {
                    circle.SetAttribute("cy", _circleAttributes.Cy.ToString(numformat));
                }

                if (_transform != null && _transform.AnimVal.NumberOfItems > 0)
                {
                    Matrix mt = ((SvgTransformList)_transform.AnimVal).TotalMatrix.ToMatrix();
                    if (!mt.IsIdentity)
                    {
                        float[] elements = mt.Elements;
                        // Elements come out in the order a, b, c, d, e, f, so scale(2) is written
                        // as matrix(2,0,0,2,0,0).
                        circle.SetAttribute("transform",
                                              "matrix(" + elements[0].ToString(numformat) + "," + elements[1].ToString(numformat) +
                                              "," + elements[2].ToString(numformat) + "," + elements[3].ToString(numformat) +
                                              "," + elements[4].ToString(numformat) + "," + elements[5].ToString(numformat) + ")");
                    }
                }
            }
            doc.Static = false;
        }
    }
}
