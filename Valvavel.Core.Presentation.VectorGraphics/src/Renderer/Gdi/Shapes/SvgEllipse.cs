/*
 * Holds an ellipse's centre and two radii and turns them into a cached GDI+ ellipse path. Values
 * are loaded from attribute strings or from an SVG ellipse element, and are written back into a
 * DOM ellipse element. GetGraphicsPath builds the path once under _lockObject and returns clones,
 * while Invalidate disposes the cache. The optional transform list supplies both GetTransform and
 * the matrix text written to the DOM.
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
    [Serializable]
    public class SvgEllipse : GDIPathGraphicsNode
    {
        private EllipseAttributes _ellipseAttributes;
        /// <summary>
        /// The cached path is null until GetGraphicsPath builds it, and it is null again after
        /// Invalidate or after deserialization, since it is excluded from serialization.
        /// </summary>
        [NonSerialized]
        private GraphicsPath _gp;
        private ISvgAnimatedTransformList _transform;

        public SvgEllipse(string nodeType) : base(nodeType)
        {
            _ellipseAttributes = new EllipseAttributes();
            _ellipseAttributes.Changed += SvgAttributes_Changed;
            _gp = null;
        }

        protected override IDrawingAttribute GetDrawingAttribute()
        {
            return _ellipseAttributes;
        }
        protected override IGraphicsAttribute GetGraphicsAttribute()
        {
            return _ellipseAttributes;
        }

        /// <summary>
        /// Centre, both radii, stroke and stroke width change the bounding rectangle, so only those
        /// names invalidate it.
        /// </summary>
        protected virtual void SvgAttributes_Changed(object sender, SvgAttributeChangedEventArgs e)
        {
            switch (e.AttributeName)
            {
                case "Rx":
                case "Ry":
                case "Cx":
                case "Cy":
                case "Stroke":
                case "StrokeWidth":
                    InvalidateBoundingRect();
                    break;
            }
        }

        #region Properties
        public EllipseAttributes Attributes { get { return _ellipseAttributes; } }

        public ISvgAnimatedTransformList TransformAttribute
        {
            get { return _transform; }
            set
            {
                // Swapping the list invalidates the cached transformation matrix, so the new
                // transform takes effect.
                _transform = value;
                InvalidateCTMTransformMatrix();
            }
        }
        #endregion
        /// <summary>
        /// With no list the result is the identity; otherwise the six entries of the total matrix
        /// map onto the GDI+ Matrix constructor in order, so scale(2,3) gives 2, 0, 0, 3, 0, 0.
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
        /// Transform is routed through TransformAttribute so the matrix cache is invalidated;
        /// unknown names are passed to the base class.
        /// </summary>
        public override void SetAttribute(string attName, string attValue)
        {
            switch (attName)
            {
                case "cx":
                    _ellipseAttributes.Cx = StringUtil.GetFloatValue(attValue, 0f);
                    break;
                case "cy":
                    _ellipseAttributes.Cy = StringUtil.GetFloatValue(attValue, 0f);
                    break;
                case "rx":
                    _ellipseAttributes.Rx = StringUtil.GetFloatValue(attValue, 0f);
                    break;
                case "ry":
                    _ellipseAttributes.Ry = StringUtil.GetFloatValue(attValue, 0f);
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
        /// All four values are parsed as plain floats with StringUtil and always overwritten, so a
        /// missing property yields whatever GetFloatValue returns for it rather than keeping the
        /// old value.
        /// </summary>
        public override void SetAttributesFromDom<T>(T svgEl)
        {
            SvgEllipseElement ellipseEl = svgEl as SvgEllipseElement;
            if (ellipseEl != null)
            {
                _ellipseAttributes.Cx = StringUtil.GetFloatValue(ellipseEl.GetPropertyValue("cx"), 0f);
                _ellipseAttributes.Cy = StringUtil.GetFloatValue(ellipseEl.GetPropertyValue("cy"), 0f);
                _ellipseAttributes.Rx = StringUtil.GetFloatValue(ellipseEl.GetPropertyValue("rx"), 0f);
                _ellipseAttributes.Ry = StringUtil.GetFloatValue(ellipseEl.GetPropertyValue("ry"), 0f);
                // Invalidate followed by GetGraphicsPath rebuilds _gp from the new radii before
                // AttributeReader receives it; the returned clone is not needed and is disposed
                // straight away.
                Invalidate();
                GetGraphicsPath().Dispose();
                _ellipseAttributes = (EllipseAttributes)AttributeReader.GetAttributes(_ellipseAttributes, ellipseEl, _gp);
                _transform = new SvgAnimatedTransformList(ellipseEl.GetAttribute("transform"));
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
        /// Writes the ellipse into its DOM element, creating one and appending it under pNode on
        /// first use; the document stays static until all attributes are set.
        /// </summary>
        public override void UpdateDomElement(ISvgElement pNode)
        {
            SvgElement parentEl = pNode as SvgElement;
            if (parentEl == null) return;
            SvgDocument doc = parentEl.OwnerDocument;
            doc.Static = true;
            if (DomNode == null)
            {
                SvgEllipseElement ellEl = new SvgEllipseElement(string.Empty, "ellipse", NameSpace, doc);
                DomNode = ellEl;
                parentEl.AppendChild(ellEl);
            }
            SvgEllipseElement ellipse = DomNode as SvgEllipseElement;
            if (ellipse != null)
            {
                // The fixed en-US format with '.' keeps a number such as 12.5 from being written
                // with a culture's comma.
                NumberFormatInfo numformat = new CultureInfo("en-US", false).NumberFormat;
                numformat.NumberDecimalSeparator = ".";
                AttributeWriter.UpdateDOMDrawingAttributes(_ellipseAttributes, ellipse);
                // float.MaxValue stands for an unset value and suppresses that attribute.
                if (_ellipseAttributes.Rx != float.MaxValue)
                {
                    ellipse.SetAttribute("rx", _ellipseAttributes.Rx.ToString(numformat));
                }
                if (_ellipseAttributes.Ry != float.MaxValue)
                {
                    ellipse.SetAttribute("ry", _ellipseAttributes.Ry.ToString(numformat));
                }

                if (_ellipseAttributes.Cy != float.MaxValue)
                {
                    ellipse.SetAttribute("cy", _ellipseAttributes.Cy.ToString(numformat));
                }

                if (_ellipseAttributes.Cx != float.MaxValue)
                {
                    ellipse.SetAttribute("cx", _ellipseAttributes.Cx.ToString(numformat));
                }

                // A transform is written only when the list is non-empty and its combined matrix
                // differs from the identity, and it is written as a single matrix(a,b,c,d,e,f)
                // value.
                if (_transform != null && _transform.AnimVal.NumberOfItems > 0)
                {
                    Matrix mt = ((SvgTransformList)_transform.AnimVal).TotalMatrix.ToMatrix();
                    if (!mt.IsIdentity)
                    {
                        float[] elements = mt.Elements;
                        ellipse.SetAttribute("transform",
                                              "matrix(" + elements[0].ToString(numformat) + "," + elements[1].ToString(numformat) +
                                              "," + elements[2].ToString(numformat) + "," + elements[3].ToString(numformat) +
                                              "," + elements[4].ToString(numformat) + "," + elements[5].ToString(numformat) + ")");
                    }
                }
            }
            doc.Static = false;
        }

        /// <summary>
        /// Callers receive a clone they must dispose, while the cached path stays owned by this
        /// node; the lock keeps building and cloning from overlapping with Invalidate.
        /// </summary>
        public override GraphicsPath GetGraphicsPath()
        {
            lock (_lockObject)
            {
                if ((_gp == null))
                {
                    _gp = new GraphicsPath();
                    // The bounding box runs from the centre minus each radius and spans twice each
                    // radius, so cx=50, cy=40, rx=30, ry=10 gives x=20, y=30, width=60, height=20.
                    _gp.AddEllipse(_ellipseAttributes.Cx - _ellipseAttributes.Rx, _ellipseAttributes.Cy - _ellipseAttributes.Ry, _ellipseAttributes.Rx * 2, _ellipseAttributes.Ry * 2);
                }
                return _gp.Clone() as GraphicsPath;
            }
        }
    }
}
