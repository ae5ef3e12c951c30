/*
 * Text rendering node that reads x, y, dx and dy from a text positioning element and keeps a
 * text-decoration style. It builds its outline path once from the origin and hands out copies of
 * it.
 */
using System;
using System.Runtime;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes;
using System.Drawing;
using System.Drawing.Drawing2D;


namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.Text
{
    [Serializable]
    public class SvgText : SvgTextContent
    {
        #region Public Constructors

        public SvgText(string nodeType)
            : base(nodeType)
        {
            _textAttributes = new TextAttributes();
        }


        #endregion

        #region Public Methods



        public override void SetAttributesFromDom<T>(T svgEl)
        {
            // An element that is not a text positioning element is ignored.
            SvgTextPositioningElement elm = svgEl as SvgTextPositioningElement;
            if (elm != null)
            {
                // Position and offsets are read only while the node has no children; once children
                // exist, the call changes nothing.
                if (ChildNodesList.Count == 0)
                {
                    string strLength = elm.GetAttribute("x");
                    if (!string.IsNullOrEmpty(strLength))
                    {
                        SvgLength length =
                            new SvgLength(elm, "x", SvgLengthDirection.Viewport, strLength);
                        _textAttributes.X = (float) length.Value;
                    }

                    strLength = elm.GetAttribute("y");
                    if (!string.IsNullOrEmpty(strLength))
                    {
                        SvgLength length =
                            new SvgLength(elm, "y", SvgLengthDirection.Viewport, strLength);
                        _textAttributes.Y = (float) length.Value;
                    }

                    strLength = elm.GetAttribute("dx");
                    if (!string.IsNullOrEmpty(strLength))
                    {
                        SvgLength length =
                            new SvgLength(elm, "dx", SvgLengthDirection.Viewport, strLength);
                        _textAttributes.Dx = (float) length.Value;
                    }

                    strLength = elm.GetAttribute("dy");
                    if (!string.IsNullOrEmpty(strLength))
                    {
                        SvgLength length =
                            new SvgLength(elm, "dy", SvgLengthDirection.Viewport, strLength);
                        _textAttributes.Dy = (float) length.Value;
                    }

                    // Generic attributes are merged onto the text attributes, and the current
                    // cached path is passed along.
                    _textAttributes =
                        (TextAttributes) AttributeReader.GetAttributes(_textAttributes, elm, _gp);
                }
            }
        }

        public override void SetAttribute(string attName, string attValue)
        {
            base.SetAttribute(attName,attValue);
            if(attName == "text-decoration")
            {
                // Only "line-through" and "underline" change the style; any other value, such as
                // "none", gives Regular. Invalidate is called only for this attribute.
                FontStyle textDeco = FontStyle.Regular;
                if(attValue == "line-through")
                    textDeco = FontStyle.Strikeout;
                if(attValue == "underline")
                    textDeco = FontStyle.Underline;
                _textAttributes.TextDecoration = textDeco;
                Invalidate();
            }
            
        }

        #endregion

        #region Graphics Path

      

        /// <summary>
        /// The path is built once under the lock, with layout starting at (0,0). Each call returns
        /// a clone, so a caller changing the result does not alter the cached path.
        /// </summary>
        public override GraphicsPath GetGraphicsPath()
        {
            lock (_lockObject)
            {
                if (_gp == null)
                {
                    _gp = new GraphicsPath();
                    PointF pt = new PointF(0, 0);
                    GetGraphicsPath(ref pt, _gp);
                }
                return _gp.Clone() as GraphicsPath;
            }
        }
        #endregion
    }
}
