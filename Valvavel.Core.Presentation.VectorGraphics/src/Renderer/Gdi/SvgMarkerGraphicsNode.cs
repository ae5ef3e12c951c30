/*
 * Builds SVG markers and paints them with GDI+ at the vertices of a path. The node is made either
 * from a marker element or from ready MarkerAttributes. From an element, GetAttributesFromDom
 * reads units, reference point, size, viewBox and orient, then turns the marker's children into a
 * rendering tree under a private group. That group's viewBox mirrors the marker's. PaintMarker is
 * then called once per marker position with a path node that also implements ISharpMarkerHost; for
 * each chosen vertex it stacks translate, rotate, optional stroke-width scale and viewBox mapping,
 * then renders the group.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg.Rendering;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.ContainerElements;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes.Interfaces;
using RectangleF = System.Drawing.RectangleF;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi
{
    #region SvgMarkerGraphicsPath

    [Serializable]
    public class SvgMarkerGraphicsNode : PaintServer
    {
        #region Private Fields

        /// <summary>
        /// Holds the marker's content tree; the same group is rendered again for every vertex
        /// PaintMarker visits.
        /// </summary>
        private SvgG _markerGraphElm;
        private GroupAttributes _markerGraphAttr;
        /// <summary>
        /// Marker settings filled by GetAttributesFromDom or passed to the second constructor;
        /// PaintMarker and GetViewBoxTransform read them.
        /// </summary>
        private MarkerAttributes _attributes;

        #endregion

        #region Plublic Constructors

        /// <summary>
        /// Initializes a new instance of the SvgMarkerNode class.
        /// </summary>
        /// <param name="markerElement">SVG marker element</param>
        public SvgMarkerGraphicsNode(SvgMarkerElement markerElement)
        {
            _markerGraphElm = new SvgG("g")
                              ;

            _markerGraphAttr = new GroupAttributes();

            // _attributes is still null before this call creates it, so the viewBox copy on the
            // next line must come after it.
            GetAttributesFromDom(markerElement);
            _markerGraphAttr.ViewBox = _attributes.ViewBox;

            _markerGraphElm.Attributes = _markerGraphAttr;
        }


        /// <summary>
        /// Initializes a new instance of the SvgMarkerNode class.
        /// </summary>
        /// <param name="markerAttributes">marker attributes</param>
        public SvgMarkerGraphicsNode(MarkerAttributes markerAttributes)
        {
            // Unlike the element constructor, no BuildTree call happens here, so no children are
            // read from a DOM.
            _attributes = markerAttributes;
            _markerGraphElm = new SvgG("g");
            _markerGraphAttr = new GroupAttributes();
            _markerGraphAttr.ViewBox = _attributes.ViewBox;

            _markerGraphElm.Attributes = _markerGraphAttr;
        }


    
        #endregion

        #region Public Methods

        public override System.Drawing.Brush GetBrush(RectangleF bounds)
        {
            return null;
        }


        protected override void GetAttributesFromDom(SvgElement elm)
        {
            // A non-marker element is ignored and _attributes is left as it was.
            if (!(elm is SvgMarkerElement))
                return;
                
            SvgMarkerElement markerElement = elm as SvgMarkerElement;
            if (_attributes == null)
            {
                _attributes = new MarkerAttributes();
            }
            if (_attributes != null)
            {
                // Any markerUnits value other than userSpaceOnUse becomes StrokeWidth, which
                // PaintMarker later turns into a scale by the path's stroke width.
                ushort unit = markerElement.MarkerUnits.AnimVal;
                if (unit.Equals((ushort) SvgUnitType.UserSpaceOnUse))
                {
                    _attributes.MarkerUnits = SvgMarkerUnit.UserSpaceOnUse;
                }
                else
                {
                    _attributes.MarkerUnits = SvgMarkerUnit.StrokeWidth;
                }

                // Each of refX, refY, markerWidth and markerHeight is set only when the property
                // is non-empty; otherwise whatever MarkerAttributes already holds stays.
                string strLength = markerElement.GetPropertyValue("refX");
                if (!string.IsNullOrEmpty(strLength))
                {
                    SvgLength length =
                        new SvgLength(markerElement, "refX", SvgLengthDirection.Viewport, strLength);
                    _attributes.RefX = (float) length.Value;
                }

                strLength = markerElement.GetPropertyValue("refY");
                if (!string.IsNullOrEmpty(strLength))
                {
                    SvgLength length =
                        new SvgLength(markerElement, "refY", SvgLengthDirection.Viewport, strLength);
                    _attributes.RefY = (float) length.Value;
                }
                strLength = markerElement.GetPropertyValue("markerWidth");
                if (!string.IsNullOrEmpty(strLength))
                {
                    SvgLength length =
                        new SvgLength(markerElement, "markerWidth", SvgLengthDirection.Viewport, strLength);
                    _attributes.MarkerWidth = (float) length.Value;
                }

                strLength = markerElement.GetPropertyValue("markerHeight");
                if (!string.IsNullOrEmpty(strLength))
                {
                    SvgLength length =
                        new SvgLength(markerElement, "markerHeight", SvgLengthDirection.Viewport, strLength);
                    _attributes.MarkerHeight = (float) length.Value;
                }
                // The viewBox is read as a raw attribute and becomes a rectangle; when it is
                // absent, ViewBox keeps its prior value, which GetViewBoxTransform treats as empty
                // when it is empty.
                strLength = markerElement.GetAttribute("viewBox");
                if (!string.IsNullOrEmpty(strLength))
                {
                    SvgRect rect = new SvgRect(strLength);
                    _attributes.ViewBox = rect.ToRectangleF();
                }
                strLength = markerElement.GetAttribute("orient");
                // An orient value other than "auto" is parsed as a fixed angle; an empty value or
                // "auto" selects Auto with angle 0, so the rotation comes from the path direction.
                if ((strLength.Length > 0) && (strLength != "auto"))
                {
                    SvgAngle angle = new SvgAngle(strLength, "0", true);
                    _attributes.Orient = SvgMarkerOrient.Angle;
                    _attributes.OrientAngle = (float) angle.Value;
                }
                else
                {
                    _attributes.Orient = SvgMarkerOrient.Auto;
                    _attributes.OrientAngle = 0;
                }
            }


            GraphicsPath gp = new GraphicsPath();
            // Generic presentation attributes are merged onto the marker settings, and the result
            // is cast back to MarkerAttributes.
            _attributes = (MarkerAttributes) AttributeReader.GetAttributes(_attributes, markerElement, gp);
            GdiRenderer renderer = new GdiRenderer();
            // The new renderer is used only to look up rendering nodes for the marker's children.
            BuildTree(markerElement as ISvgElement, _markerGraphElm, renderer);
        }

        public void PaintMarker(GdiRenderer renderer, GraphicsWrapper gr, 
            SvgMarkerPosition markerPos, GDIPathGraphicsNode refElement)
        {
            // The cast throws InvalidCastException if refElement does not implement
            // ISharpMarkerHost.
            ISharpMarkerHost markerHost = (ISharpMarkerHost) refElement;
            PointF[] pathMarkerPoints = markerHost.MarkerPositions;
            PointF[] nodes;
            // On a closed path the repeated last point is dropped so the shared vertex is not
            // marked twice: points A,B,C,A give nodes A,B,C, and the end marker lands on C.
            if (pathMarkerPoints[0].Equals(pathMarkerPoints[pathMarkerPoints.Length - 1]))
            {
                nodes = new PointF[pathMarkerPoints.Length - 1];
                Array.Copy(pathMarkerPoints, nodes, pathMarkerPoints.Length - 1);
            }
            else
            {
                nodes = new PointF[pathMarkerPoints.Length];
                Array.Copy(pathMarkerPoints, nodes, pathMarkerPoints.Length);
            }
            IDrawingAttribute attributes = refElement.DrawingAttributes;
            
            
            int startIndex;
            int arrayLength;
            switch (markerPos)
            {
                case SvgMarkerPosition.Start:
                    startIndex = 0;
                    arrayLength = 1;
                    break;
                case SvgMarkerPosition.Mid:
                    startIndex = 1;
                    // Mid covers every node except the first and last; with nodes A,B,C,D it
                    // visits indexes 1 and 2.
                    arrayLength = nodes.Length - 2;
                    break;
                default:
            
                    // Any position other than Start or Mid is treated as End and uses the last
                    // node.
                    startIndex = nodes.Length - 1;
                    arrayLength = 1;
                    break;
            }
            for (int i = startIndex; i < startIndex + arrayLength; i++)
            {
                PointF nodePoint = nodes[i];
                // The state saved here is restored at the end of the loop body, so the transforms
                // of one vertex never carry over to the next.
                GraphicsStateWrapper state = gr.Save();
                gr.TranslateTransform(nodePoint.X, nodePoint.Y);
                float angle;
                if (_attributes.Orient == SvgMarkerOrient.Angle)
                {
                    // A fixed orient angle is applied as given, ignoring the path direction.
                    gr.RotateTransform(_attributes.OrientAngle);
                }
                else
                {
                    switch (markerPos)
                    {
                        case SvgMarkerPosition.Start:
                            angle = markerHost.GetStartAngle(i+1);
                            break;
                        case SvgMarkerPosition.Mid:
                            // At a middle vertex the marker points along the bisector of the
                            // incoming segment's end angle and the outgoing segment's start angle.
                            angle = SvgNumber.CalcAngleBisection(markerHost.GetEndAngle(i),markerHost.GetStartAngle(i+1));
                            break;
                        default:
                            angle = markerHost.GetEndAngle(i);
                            break;
                    }
                    gr.RotateTransform(angle);

                }
                if (this._attributes.MarkerUnits == SvgMarkerUnit.StrokeWidth)
                {
                        // For example, with stroke width 3 a marker 10 units wide is drawn 30
                        // units wide.
                        gr.ScaleTransform(attributes.StrokeWidth, attributes.StrokeWidth);
                }
                
                // elms[0] and elms[3] are the x and y scale factors of the viewBox matrix.
                // Shifting by -refX*scale puts the reference point on the vertex: with viewBox
                // width 10, markerWidth 3 and refX 5, the scale is 0.3 and the shift is -1.5.
                float[] elms = GetViewBoxTransform().Elements;
                gr.TranslateTransform(-this._attributes.RefX * elms[0], -this._attributes.RefY * elms[3]);
                gr.ScaleTransform(elms[0], elms[3]);
                refElement.Clip(gr);
                System.Drawing.RectangleF bounds = _markerGraphElm.Attributes.ViewBox;
                // The group renders with an empty viewBox while the viewBox mapping comes from the
                // transforms above; the saved bounds are put back afterwards.
                _markerGraphElm.Attributes.ViewBox = RectangleF.Empty;
                
                _markerGraphElm.Render(renderer);
                _markerGraphElm.Attributes.ViewBox = bounds;
                gr.Restore(state);
            
            }
        }

            #endregion

        #region Private Methods

        /// <summary>
        /// Builds translate(refX, refY), then scale(marker size / viewBox size), then
        /// translate(-viewBox origin); only its scale factors are used by PaintMarker. With no
        /// viewBox, the viewBox size equals the marker size, so the scale is 1.
        /// </summary>
        private Matrix GetViewBoxTransform()
        {
            double moveX = 0.0;
            double moveY = 0.0;
            double viewBoxWidth = 0.0;
            double viewBoxHeight = 0.0;
            Matrix transform = new Matrix();
            double viewPortWidth = (double) _attributes.MarkerWidth;
            double viewPortHeight = (double) _attributes.MarkerHeight;


            transform.Translate(_attributes.RefX, _attributes.RefY);
            if (!(_attributes.ViewBox).IsEmpty)
            {
                moveX += -_attributes.ViewBox.X;
                moveY += -_attributes.ViewBox.Y;
                viewBoxWidth = (double) _attributes.ViewBox.Width;
                viewBoxHeight = (double) _attributes.ViewBox.Height;

                // A negative viewBox width or height stops early and returns only the reference
                // translation, with no scale.
                if ((viewBoxWidth < 0.0) || (viewBoxHeight < 0.0))
                    return transform;
            }
            else // no viewbox provided, use viewport parameters 
            {
                viewBoxWidth = viewPortWidth;
                viewBoxHeight = viewPortHeight;
            }
            double scaleX = 1.0, scaleY = 1.0;
            // A zero viewBox dimension keeps a scale of 1 on that axis instead of dividing by
            // zero.
            if (viewBoxWidth != 0)
            {
                scaleX = viewPortWidth / viewBoxWidth;
            }

            if (viewBoxHeight != 0)
            {
                scaleY = viewPortHeight / viewBoxHeight;
            }


            // scale everything
            transform.Scale((float) scaleX, (float) scaleY);

            // move points so that topleft of viewbox is at (0,0)
            transform.Translate((float) moveX, (float) moveY);
            return transform;
        }

        /// <summary>
        /// Walks the DOM children recursively. Only SvgElement nodes for which the renderer returns
        /// a rendering node are attached, each before its attributes are set; an element without a
        /// rendering node is skipped together with its whole subtree.
        /// </summary>
        private void BuildTree(ISvgElement svgNode, RenderingNode parent, GdiRenderer renderer)
        {
            foreach (System.Xml.XmlNode node in svgNode.ChildNodes)
            {
                if (node is SvgElement)
                {
                    RenderingNode elms = renderer.GetRenderingNode(node as ISvgElement);

                    if (elms != null)
                    {
                        parent.SetChildNode(elms);
                        elms.SetAttributesFromDom(node as SvgElement);

                        BuildTree(node as SvgElement, elms, renderer);
                    }
                }
            }
        }

        #endregion
    }

    #endregion
}
