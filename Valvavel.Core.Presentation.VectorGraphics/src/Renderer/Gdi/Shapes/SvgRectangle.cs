/*
 * Draws an SVG rect through GDI+, with square corners or, when rx or ry is set, rounded ones.
 * Geometry arrives through SetAttribute as plain numbers, or through SetAttributesFromDom as
 * SvgLength values read from the element. GetGraphicsPath builds the outline lazily under a lock,
 * caches it until Invalidate, and returns a clone. The attributes' Changed event drives
 * invalidation. UpdateDomElement writes position, size, radii and any non-identity transform back
 * to a rect element.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes.Interfaces;
using Valvavel.Core.Presentation.VectorGraphics.Text;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.Shapes
{
    /// <remarks>
    /// Standard: http://www.w3.org/TR/SVG/shapes.html#RectElement    
    /// </remarks>
    [Serializable()]
    public class SvgRectangle : GDIPathGraphicsNode
    {
        #region Private Fields

        private RectAttributes _rectAttributes;
        /// <summary>
        /// Not serialized, so after deserialization it is null and GetGraphicsPath rebuilds it.
        /// </summary>
        [NonSerialized()] private GraphicsPath _gp;
        private ISvgAnimatedTransformList _transform;

        #endregion

        #region Constructors

        public SvgRectangle(string nodeType)
            : base(nodeType)
        {
            _rectAttributes = new RectAttributes();
            // Subscribing here lets position and size edits made straight on Attributes clear the
            // cached path.
            _rectAttributes.Changed += SvgAttributes_Changed;
            _gp = null;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Appends a rounded outline to _gp, which must already exist; being private, it is called
        /// only from GetGraphicsPath while the lock is held. The adjusted radii are written back
        /// into the attributes, so later UpdateDomElement output carries them.
        /// </summary>
        private void AddRoundedRectangle(RectangleF rect)
        {
            // A zero radius takes the other one's value, so rx of 5 alone gives 5 by 5 corners.
            if (_rectAttributes.Rx == 0)
            {
                _rectAttributes.Rx = _rectAttributes.Ry;
            }
            else if (_rectAttributes.Ry == 0)
            {
                _rectAttributes.Ry = _rectAttributes.Rx;
            }

            //If rx is greater than half of ‘width’, then the value of half of ‘width’ 
            //is used instead. 
            //If ry is greater than half of ‘height’, then the value of half of ‘height’ 
            //is used instead. 
            _rectAttributes.Rx = Math.Min(rect.Width / 2, _rectAttributes.Rx);
            // Example: a 100 by 40 rect with rx 30 and ry 0 first gets ry 30, then rx stays 30
            // (half the width is 50) and ry is cut to 20 (half the height).
            _rectAttributes.Ry = Math.Min(rect.Height / 2, _rectAttributes.Ry);

            // RxRight is where the top edge stops and the top-right corner begins; in the example,
            // with x at 0, the top line runs from 30 to 70.
            float RxRight = rect.X + rect.Width - _rectAttributes.Rx;
            _gp.AddLine(rect.X + _rectAttributes.Rx, rect.Y, RxRight, rect.Y); // top line
            // GDI+ arc angles run clockwise from the positive x axis, so 270 is the top of the
            // ellipse. Each corner sweeps 90 degrees inside a 2*Rx by 2*Ry box: top right from
            // 270, bottom right from 0, bottom left from 90, top left from 180.
            _gp.AddArc(RxRight - _rectAttributes.Rx, rect.Y,
                _rectAttributes.Rx * 2, _rectAttributes.Ry * 2, 270, 90); // top right

            float right = rect.X + rect.Width;
            float RyBottom = rect.Y + rect.Height - _rectAttributes.Ry;
            _gp.AddLine(right, rect.Y + _rectAttributes.Ry, right, RyBottom); // right line
            _gp.AddArc(right - _rectAttributes.Rx * 2,
                RyBottom - _rectAttributes.Ry,
                _rectAttributes.Rx * 2, _rectAttributes.Ry * 2, 0, 90); // bottom right

            _gp.AddLine(right - _rectAttributes.Rx, rect.Y + rect.Height,
                rect.X + _rectAttributes.Rx, rect.Y + rect.Height); // bottom line
            _gp.AddArc(rect.X, RyBottom - _rectAttributes.Ry,
                _rectAttributes.Rx * 2, _rectAttributes.Ry * 2, 90, 90); // bottom left

            // Each segment starts where the previous one ended, going clockwise, and the top-left
            // arc ends at the start of the top line, so the pieces join into one figure.
            _gp.AddLine(rect.X, RyBottom, rect.X, rect.Y + _rectAttributes.Ry); // left line
            _gp.AddArc(rect.X, rect.Y, _rectAttributes.Rx * 2, 
                _rectAttributes.Ry * 2, 180, 90); // top left
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Geometry changes clear the cached outline and the bounding rectangle; stroke changes
        /// only clear the bounding rectangle.
        /// </summary>
        protected virtual void SvgAttributes_Changed(object sender, SvgAttributeChangedEventArgs e)
        {
            // Names other than the six listed fall through with no action.
            switch (e.AttributeName)
            {
                case "Width":
                case "Height":
                case "X":
                case "Y":
                    Invalidate();
                    break;
                case "Stroke":
                case "StrokeWidth":
                    InvalidateBoundingRect();
                    break;
            }
        }

        #endregion

        #region Properties

        public RectAttributes Attributes
        {
            get { return _rectAttributes; }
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
            // Identity when no transform is set; otherwise the list's total matrix in A to F
            // order.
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

        protected override IDrawingAttribute GetDrawingAttribute()
        {
            return _rectAttributes;
        }

        protected override IGraphicsAttribute GetGraphicsAttribute()
        {
            return _rectAttributes;
        }

        public override void SetAttribute(string attName, string attValue)
        {
            switch (attName)
            {
                case "x":
                    // These cases store the result of StringUtil.GetFloatValue with 0 as its
                    // second argument. No SvgLength is built here, unlike in SetAttributesFromDom,
                    // and any invalidation is left to the attributes' Changed event.
                    _rectAttributes.X = StringUtil.GetFloatValue(attValue, 0);
                    break;
                case "y":
                    _rectAttributes.Y = StringUtil.GetFloatValue(attValue, 0);
                    break;
                case "width":
                    _rectAttributes.Width = StringUtil.GetFloatValue(attValue, 0);
                    break;
                case "height":
                    _rectAttributes.Height = StringUtil.GetFloatValue(attValue, 0);
                    break;
                case "rx":
                    _rectAttributes.Rx = StringUtil.GetFloatValue(attValue, 0);
                    break;
                case "ry":
                    _rectAttributes.Ry = StringUtil.GetFloatValue(attValue, 0);
                    break;
                case "transform":
                    // Uses the property so that InvalidateCTMTransformMatrix runs.
                    TransformAttribute = new SvgAnimatedTransformList(attValue);
                    break;
                default:
                    base.SetAttribute(attName, attValue);
                    break;
            }
        }

        public override void SetAttributesFromDom<T>(T svgEl)
        {
            // Elements that are not rect elements are ignored.
            SvgRectElement el = svgEl as SvgRectElement;
            if (el != null)
            {
                // Get attributes from element.
                string xStr = el.GetPropertyValue("x");
                // A missing or empty property keeps the current value. Each present one becomes an
                // SvgLength tagged with its axis, horizontal for x, width and rx and vertical for
                // y, height and ry, and its Value is stored as a float.
                if (!string.IsNullOrEmpty(xStr))
                {
                    SvgLength lXAtt = new SvgLength(el, "x", SvgLengthDirection.Horizontal, xStr);
                    _rectAttributes.X = (float)lXAtt.Value;
                }


                string yStr = el.GetPropertyValue("y");
                if (!string.IsNullOrEmpty(yStr))
                {
                    SvgLength lYAtt = new SvgLength(el, "y", SvgLengthDirection.Vertical, yStr);
                    _rectAttributes.Y = (float)lYAtt.Value;
                }

                string widthStr = el.GetPropertyValue("width");
                if (!string.IsNullOrEmpty(widthStr))
                {
                    SvgLength lWidthAtt = new SvgLength(el, "width", SvgLengthDirection.Horizontal, widthStr);
                    _rectAttributes.Width = (float)lWidthAtt.Value;
                }

                string heightStr = el.GetPropertyValue("height");
                if (!string.IsNullOrEmpty(heightStr))
                {
                    SvgLength lHeightAtt = new SvgLength(el, "height", SvgLengthDirection.Vertical, heightStr);
                    _rectAttributes.Height = (float)lHeightAtt.Value;
                }

                string rxStr = el.GetPropertyValue("rx");
                if (!string.IsNullOrEmpty(rxStr))
                {
                    SvgLength lRxAtt = new SvgLength(el, "rx", SvgLengthDirection.Horizontal, rxStr);
                    _rectAttributes.Rx = (float)lRxAtt.Value;
                }

                string ryStr = el.GetPropertyValue("ry");
                if (!string.IsNullOrEmpty(ryStr))
                {
                    SvgLength lRyAtt = new SvgLength(el, "ry", SvgLengthDirection.Vertical, ryStr);
                    _rectAttributes.Ry = (float)lRyAtt.Value;
                }

                // Clearing the cache and requesting a path, whose clone is disposed at once,
                // leaves a _gp rebuilt from the new geometry for AttributeReader.
                Invalidate();
                GetGraphicsPath().Dispose();

                // The object AttributeReader returns replaces the field.
                _rectAttributes = (RectAttributes)AttributeReader.GetAttributes(
                    _rectAttributes, el, _gp);

                // Direct field write, so the setter's InvalidateCTMTransformMatrix call is not
                // made.
                _transform = new SvgAnimatedTransformList(el.GetAttribute("transform"));

            }
        }

        #endregion

        #region ISvgNode Members

        public override GraphicsPath GetGraphicsPath()
        {
            // The lock keeps building, cloning and Invalidate's dispose of the cached path from
            // overlapping.
            lock (_lockObject)
            {
                if (_gp == null)
                {
                    _gp = new GraphicsPath();
                    RectangleF rect =
                        new RectangleF(_rectAttributes.X, _rectAttributes.Y,
                            _rectAttributes.Width, _rectAttributes.Height);
                    // Both radii must be exactly zero for square corners; if either is nonzero the
                    // rounded path is built and the other radius is filled in from it.
                    if (_rectAttributes.Rx == 0f && _rectAttributes.Ry == 0f)
                    {
                        _gp.AddRectangle(rect);
                    }
                    else
                    {
                        this.AddRoundedRectangle(rect);
                    }
                }
                // Each caller gets its own clone to use and dispose; the cached path stays owned
                // by this node.
                return _gp.Clone() as GraphicsPath;
            }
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
            // Created and appended under the given parent only on the first call; later calls
            // rewrite the same element.
            if (DomNode == null)
            {
                DomNode = new SvgRectElement(string.Empty, "rect", NameSpace, doc);
                el.AppendChild((System.Xml.XmlNode)DomNode);
            }
            SvgRectElement rectEl = DomNode as SvgRectElement;
            if (rectEl != null)
            {
                // en-US with user overrides off and "." as the decimal separator, so 12.5 is
                // written as "12.5" whatever the machine's culture.
                NumberFormatInfo nmbFrmt = new CultureInfo("en-US", false).NumberFormat;
                nmbFrmt.NumberDecimalSeparator = ".";

                AttributeWriter.UpdateDOMDrawingAttributes(_rectAttributes, rectEl);

                // A field holding float.MaxValue is not written, while any other value, zero
                // included, is. The radii written are the ones AddRoundedRectangle may have
                // adjusted.
                if (_rectAttributes.X != float.MaxValue)
                {
                    rectEl.SetAttribute("x", _rectAttributes.X.ToString(nmbFrmt));
                }
                if (_rectAttributes.Y != float.MaxValue)
                {
                    rectEl.SetAttribute("y", _rectAttributes.Y.ToString(nmbFrmt));
                }
                if (_rectAttributes.Width != float.MaxValue)
                {
                    rectEl.SetAttribute("width", _rectAttributes.Width.ToString(nmbFrmt));
                }
                if (_rectAttributes.Height != float.MaxValue)
                {
                    rectEl.SetAttribute("height", _rectAttributes.Height.ToString(nmbFrmt));
                }
                if (_rectAttributes.Rx != float.MaxValue)
                {
                    rectEl.SetAttribute("rx", _rectAttributes.Rx.ToString(nmbFrmt));
                }
                if (_rectAttributes.Ry != float.MaxValue)
                {
                    rectEl.SetAttribute("ry", _rectAttributes.Ry.ToString(nmbFrmt));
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
                        rectEl.SetAttribute("transform", "matrix(" + mxElms[0].ToString(nmbFrmt) + "," +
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
    }
}
