/*
 * Renders an SVG group as a GDI+ graphics node that holds child rendering nodes and draws them in
 * one shared coordinate system. Attributes arrive either all at once from the DOM through
 * SetAttributesFromDom, which resolves lengths and the viewBox into _groupAttributes, or one at a
 * time through SetAttribute, which also passes most of them on to direct graphics children. At
 * render time BeforeRender saves the graphics state, runs the base quality and transform steps,
 * then adds the ScaleX/ScaleY factors and the viewBox mapping before clipping. AddElement attaches
 * a child and fills its unset paint values from the group's. UpdateDomElement writes the state
 * back into a g element, and GetGraphicsPath merges the children's paths into one.
 */
using Valvavel.Core.Presentation.VectorGraphics.Dom.Css;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg.Rendering;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes.Interfaces;
using Valvavel.Core.Presentation.VectorGraphics.Text;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Text;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.ContainerElements
{
    [Serializable]
    public class SvgG : GraphicsNode
    {
        /// <summary>
        /// One object serves as both the drawing and the graphics attributes, since
        /// GetDrawingAttribute and GetGraphicsAttribute return it, and it also holds X, Y, Width,
        /// Height and ViewBox.
        /// </summary>
        protected GroupAttributes _groupAttributes;
        /// <summary>
        /// Stays null until a transform is set, and GetTransform then returns null.
        /// </summary>
        protected ISvgAnimatedTransformList _transform;
        /// <summary>
        /// Last matrix built by GetViewBoxTransform; it is not serialized, so after deserialization
        /// the next call sees a change and invalidates the CTM.
        /// </summary>
        [NonSerialized]
        protected Matrix _oldViewBoxTransformMatrix = null;
        /// <summary>
        /// Extra scale factors applied in BeforeRender; 1 means none, and the Scale call is then
        /// skipped.
        /// </summary>
        protected float _scaleX = 1f;
        protected float _scaleY = 1f;

        public SvgG(string nodeType) : base(nodeType)
        {
            _groupAttributes = new GroupAttributes();
        }

        /// <summary>
        /// Copies a group paint value into the child only where the child's value is unset: a null
        /// paint server, fill or stroke, Color.Empty, or float.MinValue for opacities and width. A
        /// paint server takes priority over a plain fill or stroke. For example, if the group has a
        /// gradient paint server and Fill "red" and the child has neither, only the paint server is
        /// copied and the child's Fill stays null, because the else branch is skipped.
        /// </summary>
        private void FillEmptyAttributes(GraphicsNode cild)
        {
            IDrawingAttribute gAttribs = cild.DrawingAttributes;

            if (gAttribs.FillPaintServer.PaintServer == null && Attributes.FillPaintServer.PaintServer != null)
            {
                gAttribs.FillPaintServer.PaintServer = Attributes.FillPaintServer.PaintServer;
            }
            else if (gAttribs.Fill == null && Attributes.Fill != null)
            {
                gAttribs.Fill = Attributes.Fill;
            }

            // float.MinValue marks an unset opacity, so a child with an explicit 0 keeps its 0.
            if (gAttribs.FillOpacity == float.MinValue && Attributes.FillOpacity != float.MinValue)
            {
                gAttribs.FillOpacity = Attributes.FillOpacity;
            }

            if (gAttribs.StrokePaintServer.PaintServer == null && Attributes.StrokePaintServer.PaintServer != null)
            {
                gAttribs.StrokePaintServer.PaintServer = Attributes.StrokePaintServer.PaintServer;
            }
            else if (gAttribs.Stroke == null && Attributes.Stroke != null)
            {
                gAttribs.Stroke = Attributes.Stroke;
            }

            // Colors are checked separately from the paint servers, so a child can receive both a
            // paint server and a color.
            if (gAttribs.FillColor == Color.Empty && Attributes.FillColor != Color.Empty)
            {
                gAttribs.FillColor = Attributes.FillColor;
            }
            if (gAttribs.StrokeColor == Color.Empty && Attributes.StrokeColor != Color.Empty)
            {
                gAttribs.StrokeColor = Attributes.StrokeColor;
            }
            if (gAttribs.StrokeOpacity == float.MinValue && Attributes.StrokeOpacity != float.MinValue)
            {
                gAttribs.StrokeOpacity = Attributes.StrokeOpacity;
            }
            if (gAttribs.StrokeWidth == float.MinValue && Attributes.StrokeWidth != float.MinValue)
            {
                gAttribs.StrokeWidth = Attributes.StrokeWidth;
            }
        }

        /// <summary>
        /// Replacing this object also replaces what GetDrawingAttribute and GetGraphicsAttribute
        /// return.
        /// </summary>
        public GroupAttributes Attributes
        {
            get { return _groupAttributes; }
            set { _groupAttributes = value; }
        }

        /// <summary>
        /// The setters of ScaleX, ScaleY and GroupTransform store the value first and then call
        /// InvalidateCTMTransformMatrix.
        /// </summary>
        public float ScaleX
        {
            get { return _scaleX; }
            set
            {
                _scaleX = value;
                InvalidateCTMTransformMatrix();
            }
        }
        public float ScaleY
        {
            get { return _scaleY; }
            set
            {
                _scaleY = value;
                InvalidateCTMTransformMatrix();
            }
        }
        public ISvgAnimatedTransformList GroupTransform
        {
            get { return _transform; }
            set
            {
                _transform = value;
                InvalidateCTMTransformMatrix();
            }
        }

        /// <summary>
        /// The x, y, width and height values are parsed with 0 as the fallback. A transform goes
        /// through the GroupTransform setter, so invalidation runs, and every other name goes to
        /// the base. After that the value is forwarded. For example, SetAttribute("fill", "red")
        /// reaches the base and each direct GraphicsNode child, while SetAttribute("x", "10")
        /// changes only the group's X.
        /// </summary>
        public override void SetAttribute(string attName, string attValue)
        {
            switch (attName)
            {
                case "x":
                    _groupAttributes.X = StringUtil.GetFloatValue(attValue, 0);
                    break;
                case "y":
                    _groupAttributes.Y = StringUtil.GetFloatValue(attValue, 0);
                    break;
                case "width":
                    _groupAttributes.Width = StringUtil.GetFloatValue(attValue, 0);
                    break;
                case "height":
                    _groupAttributes.Height = StringUtil.GetFloatValue(attValue, 0);
                    break;
                case "transform":
                    GroupTransform = new SvgAnimatedTransformList(attValue);
                    break;
                default:
                    base.SetAttribute(attName, attValue);
                    break;
            }

            // Each attribute except transform, opacity, x and y is also pushed to direct graphics
            // children, since those would compound if a child applied them again on top of the
            // group's.
            foreach (RenderingNode renderingNode in ChildNodesList)
            {
                // Only direct children are reached here; a child that is itself an SvgG forwards
                // the value again through this same method.
                if (renderingNode is GraphicsNode && attName != "transform" && attName != "opacity" && attName != "x" && attName != "y")
                {
                    (renderingNode as GraphicsNode).SetAttribute(attName, attValue);
                }
            }
        }

        /// <summary>
        /// Both accessors return the same object, so an edit through either one changes the same
        /// state.
        /// </summary>
        protected override IDrawingAttribute GetDrawingAttribute()
        {
            return _groupAttributes;
        }

        protected override IGraphicsAttribute GetGraphicsAttribute()
        {
            return _groupAttributes;
        }

        /// <summary>
        /// Invalidation is only passed on to each child node.
        /// </summary>
        public override void Invalidate()
        {
            foreach (RenderingNode node in ChildNodesList)
            {
                node.Invalidate();
            }
        }

        /// <summary>
        /// Maps the viewBox onto the X/Y/Width/Height viewport. GDI+ prepends each operation, so a
        /// point is first moved by the negative viewBox origin, then scaled, then moved to X,Y.
        /// Example: X=10, Y=20, width 200, height 100, viewBox 50 25 100 50 gives a scale of 2,2;
        /// the point (50,25) becomes (0,0), stays (0,0) after scaling, and ends at (10,20).
        /// </summary>
        public Matrix GetViewBoxTransform()
        {
            double viewboxX = 0, viewboxY = 0, viewboxWidth = 0, viewboxHeight = 0;
            Matrix matrix = new Matrix();

            double width = _groupAttributes.Width;
            double height = _groupAttributes.Height;

            matrix.Translate(_groupAttributes.X, _groupAttributes.Y);

            // RectangleF.IsEmpty is true when the width or height is zero or less, so such a
            // viewBox counts as absent.
            if (!_groupAttributes.ViewBox.IsEmpty)
            {
                viewboxX += -(_groupAttributes.ViewBox.X);
                viewboxY += -(_groupAttributes.ViewBox.Y);

                viewboxWidth = _groupAttributes.ViewBox.Width;
                viewboxHeight = _groupAttributes.ViewBox.Height;

                if (viewboxWidth < 0 || viewboxHeight < 0)
                {
                    return matrix;
                }
            }
            else
            {
                // Without a viewBox the scale works out to 1 and the offsets stay 0, so only the
                // X,Y translation remains.
                viewboxWidth = width;
                viewboxHeight = height;
            }

            double scaleX = 1;
            double scaleY = 1;

            // A zero width or viewBox size leaves the scale at 1 instead of dividing by zero or
            // collapsing the content.
            if (viewboxWidth != 0 && (width != 0))
            {
                scaleX = width / viewboxWidth;
            }
            if (viewboxHeight != 0 && (height != 0))
            {
                scaleY = height / viewboxHeight;
            }

            matrix.Scale((float)scaleX, (float)scaleY);

            matrix.Translate((float)viewboxX, (float)viewboxY);

            // Matrix.Equals compares the elements, and on the first call the stored value is null,
            // so the CTM is always invalidated once. The stored matrix is the same instance that
            // is returned.
            if (!matrix.Equals(_oldViewBoxTransformMatrix))
            {
                _oldViewBoxTransformMatrix = matrix;
                InvalidateCTMTransformMatrix();
            }

            return matrix;
        }

        /// <summary>
        /// Returns a new Matrix on each call: null when no transform list is set, identity when the
        /// list has no total matrix, and otherwise the SvgMatrix values A to F as m11, m12, m21,
        /// m22, dx, dy.
        /// </summary>
        public override Matrix GetTransform()
        {
            Matrix aggregatedTransform = null;
            if (_transform != null)
            {
                SvgMatrix transformMatrix = _transform.AnimVal.TotalMatrix;
                if (transformMatrix != null)
                {
                    aggregatedTransform = new Matrix(transformMatrix.A, transformMatrix.B, transformMatrix.C, transformMatrix.D, transformMatrix.E, transformMatrix.F);
                }
                else
                {
                    aggregatedTransform = new Matrix();
                }
            }
            return aggregatedTransform;
        }

        /// <summary>
        /// The state is saved before anything changes so it can be restored after the children
        /// draw.
        /// </summary>
        public override void BeforeRender(ISvgRenderer renderer)
        {
            GraphicsWrapper gWrapper = ((GdiRenderer)renderer).GraphicsWrapper;

            if (gWrapper != null)
            {
                graphicsState = gWrapper.Save();
                SetQuality(gWrapper);
                Transform(gWrapper);

                Matrix matrix = gWrapper.Transform;
                // Scale prepends, so points are scaled before the transform already in the matrix.
                // Together with the prepended viewBox, a point goes viewBox first, then this
                // scale, then the existing transform. For example, with X=10 and a scale of 2, the
                // point (0,0) becomes (10,0) and then (20,0).
                if ((_scaleX != 1f) || (_scaleY != 1f))
                {
                    matrix.Scale(_scaleX, _scaleY);
                }
                Matrix viewBoxMatrix = GetViewBoxTransform();

                // Prepending applies the view-box mapping first, in the child coordinate system.
                matrix.Multiply(viewBoxMatrix, MatrixOrder.Prepend);

                // The edited matrix is written back, because the changes were made to the value
                // read from the wrapper.
                gWrapper.Transform = matrix;

                // Clipping comes after the final transform is set, so the clip applies in the
                // group's own coordinates.
                Clip(gWrapper);
            }
        }

        /// <summary>
        /// The child is attached first and only then filled. Filling happens only for GraphicsNode
        /// children and only once, when they are added.
        /// </summary>
        public void AddElement(RenderingNode child)
        {
            SetChildNode(child);
            if (child is GraphicsNode)
            {
                GraphicsNode cild = child as GraphicsNode;
                FillEmptyAttributes(cild);
            }
        }

        /// <summary>
        /// Input that is not an SvgGElement is ignored. The transform is rebuilt from the attribute
        /// on every call. x, y, width and height are read through GetPropertyValue and resolved by
        /// SvgLength along the given direction, and an absent value leaves the previous one in
        /// place.
        /// </summary>
        public override void SetAttributesFromDom<T>(T svgEl)
        {
            SvgGElement element = svgEl as SvgGElement;
            if (element != null)
            {
                _groupAttributes = (GroupAttributes)AttributeReader.GetAttributes(_groupAttributes, element);
                _transform = new SvgAnimatedTransformList(element.GetAttribute("transform"));

                string attVal = element.GetPropertyValue("x");
                if (!string.IsNullOrEmpty(attVal))
                {
                    SvgLength svgLength = new SvgLength(element, "x", SvgLengthDirection.Horizontal, attVal);
                    _groupAttributes.X = (float)svgLength.Value;
                }
                attVal = element.GetPropertyValue("y");
                if (!string.IsNullOrEmpty(attVal))
                {
                    SvgLength svgLength = new SvgLength(element, "y", SvgLengthDirection.Vertical, attVal);
                    _groupAttributes.Y = (float)svgLength.Value;
                }
                attVal = element.GetPropertyValue("width");
                if (!string.IsNullOrEmpty(attVal))
                {
                    SvgLength svgLength = new SvgLength(element, "width", SvgLengthDirection.Horizontal, attVal);
                    _groupAttributes.Width = (float)svgLength.Value;
                }
                attVal = element.GetPropertyValue("height");
                if (!string.IsNullOrEmpty(attVal))
                {
                    SvgLength svgLength = new SvgLength(element, "height", SvgLengthDirection.Vertical, attVal);
                    _groupAttributes.Height = (float)svgLength.Value;
                }

                attVal = element.GetAttribute("viewBox");
                if (!string.IsNullOrEmpty(attVal))
                {
                    // SvgRect parses the viewBox string, which ToRectangleF turns into a GDI+
                    // rectangle.
                    SvgRect viewBoxRect = new SvgRect(attVal);
                    _groupAttributes.ViewBox = viewBoxRect.ToRectangleF();
                }
            }
        }

        /// <summary>
        /// Returns null when the group is not displayed, is hidden, or when no direct
        /// GDIPathGraphicsNode child adds any points.
        /// </summary>
        public override GraphicsPath GetGraphicsPath()
        {
            GraphicsPath gp = new GraphicsPath();

            IGraphicsAttribute gAttribs = GetGraphicsAttribute();

            if (gAttribs.Display == DisplayEnum.None)
            {
                return null;
            }
            if (gAttribs.Visibility == VisibilityEnum.Hidden)
            {
                return null;
            }

            foreach (RenderingNode renderingNode in ChildNodesList)
            {
                if (renderingNode is GDIPathGraphicsNode)
                {
                    GraphicsPath childPath = (renderingNode as GDIPathGraphicsNode).GetGraphicsPath();
                    if (childPath != null && childPath.PointCount > 0)
                    {
                        IPaintAttribute pAttribs = (renderingNode as GraphicsNode).DrawingAttributes;
                        if (pAttribs != null)
                        {
                            // FillMode belongs to the whole path, so each child overwrites it and
                            // the last contributing child wins; an evenodd child followed by a
                            // nonzero child leaves Winding.
                            gp.FillMode = (pAttribs.ClipRule == "evenodd") ? FillMode.Alternate : FillMode.Winding;
                        }
                        // With connect set to true, the child's first figure is joined to the
                        // previous figure.
                        gp.AddPath(childPath, true);
                        // AddPath copies the points, so the child path can be disposed right away.
                        childPath.Dispose();
                    }
                }
            }
            if (gp.PointCount == 0)
            {
                return null;
            }
            return gp;
        }

        /// <summary>
        /// Parents that are not an SvgElement are ignored. The document is kept Static while this
        /// group's attributes are written, and it is reset before the children are updated. The g
        /// element is created and appended on the first call and reused on later calls.
        /// </summary>
        public override void UpdateDomElement(ISvgElement pNode)
        {
            SvgElement svgElement = pNode as SvgElement;
            if (svgElement == null)
            {
                return;
            }

            SvgDocument doc = svgElement.OwnerDocument;
            doc.Static = true;

            SvgGElement gElement;
            if (DomNode == null)
            {
                gElement = new SvgGElement(string.Empty, "g", NameSpace, doc);
                DomNode = gElement;

                svgElement.AppendChild(gElement);
            }

            gElement = DomNode as SvgGElement;
            if (gElement != null)
            {
                // An en-US format with a "." separator writes numbers with a dot whatever the
                // current culture is.
                NumberFormatInfo SvgNumFormat = new CultureInfo("en-US", false).NumberFormat;
                SvgNumFormat.NumberDecimalSeparator = ".";

                AttributeWriter.UpdateDOMDrawingAttributes(_groupAttributes, gElement);

                // float.MaxValue marks an unset value, and such values are not written.
                if (_groupAttributes.X != float.MaxValue)
                {
                    gElement.SetAttribute("x", _groupAttributes.X.ToString(SvgNumFormat));
                }
                if (_groupAttributes.Y != float.MaxValue)
                {
                    gElement.SetAttribute("y", _groupAttributes.Y.ToString(SvgNumFormat));
                }
                if (_groupAttributes.Width != float.MaxValue)
                {
                    gElement.SetAttribute("width", _groupAttributes.Width.ToString(SvgNumFormat));
                }
                if (_groupAttributes.Height != float.MaxValue)
                {
                    gElement.SetAttribute("height", _groupAttributes.Height.ToString(SvgNumFormat));
                }

                // The viewBox is written as "left top width height".
                if (!_groupAttributes.ViewBox.IsEmpty)
                {
                    StringBuilder str = new StringBuilder();

                    str.Append(_groupAttributes.ViewBox.Left.ToString(SvgNumFormat));
                    str.Append(" ");
                    str.Append(_groupAttributes.ViewBox.Top.ToString(SvgNumFormat));
                    str.Append(" ");
                    str.Append(_groupAttributes.ViewBox.Width.ToString(SvgNumFormat));
                    str.Append(" ");
                    str.Append(_groupAttributes.ViewBox.Height.ToString(SvgNumFormat));

                    gElement.SetAttribute("viewBox", str.ToString());
                }

                // A non-identity list is written as a single matrix(a,b,c,d,e,f). Empty or
                // identity lists write nothing and leave any existing transform attribute as it
                // is.
                if (_transform != null)
                {
                    if (_transform.AnimVal.NumberOfItems > 0)
                    {
                        Matrix matrix = _transform.AnimVal.TotalMatrix.ToMatrix();
                        if (!matrix.IsIdentity)
                        {
                            float[] elems = matrix.Elements;
                            gElement.SetAttribute("transform", "matrix(" + elems[0].ToString(SvgNumFormat) +
                                                               "," + elems[1].ToString(SvgNumFormat) +
                                                               "," + elems[2].ToString(SvgNumFormat) +
                                                               "," + elems[3].ToString(SvgNumFormat) +
                                                               "," + elems[4].ToString(SvgNumFormat) +
                                                               "," + elems[5].ToString(SvgNumFormat) + ")");
                        }
                    }
                }
            }

            doc.Static = false;

            // Children are passed DomNode, so their elements are placed under this g element.
            foreach (var child in ChildNodesList)
            {
                child.UpdateDomElement(DomNode);
            }
        }
    }
}
