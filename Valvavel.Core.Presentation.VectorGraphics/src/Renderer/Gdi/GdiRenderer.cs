/*
 * Turns an SVG document into a tree of rendering nodes, draws that tree with GDI+ into a bitmap,
 * and routes mouse input back to the document's elements. BuildTreeFromDOM walks the elements and
 * asks GetRenderingNode for a node for each one. It subscribes each node to its element's change
 * events and records the pair in a map that FindRenderingNode, BindDesirializedTree and ClearMap
 * share. Render creates a new bitmap only on the outermost of nested calls, sized and shifted by
 * CurrentViewBox, so the view box must be set, or taken from the root's size, before drawing.
 * HitTest maps a bitmap pixel back through the same view box, and OnMouseEvent uses it to raise
 * DOM events while keeping the last hovered, pressed and focused elements between calls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Xml;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Events;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg.Rendering;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.ContainerElements;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.Font;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.Shapes;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.Text;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi
{
    /// <summary>Told after the renderer has drawn: the rectangle that changed (Empty: all).</summary>
    public delegate void RenderEvent(RectangleF updatedRect);

    /// <summary>
    /// Renders a rendering tree with GDI+ onto a bitmap (RasterImage) that covers CurrentViewBox.
    /// BuildTreeFromDOM makes the tree from a document; each node keeps listening to its element.
    /// </summary>
    public class GdiRenderer : ISvgRenderer, IDisposable
    {
        private Bitmap _rasterImage;
        private GraphicsWrapper _graphicsWrapper;
        private RectangleF _currentViewBox = RectangleF.Empty;
        private Color _backColor = Color.Empty;
        /// <summary>
        /// Counts the Render calls currently running; zero means the next call is outermost, so it
        /// makes a new raster and, when it finishes, raises OnRender.
        /// </summary>
        private int _renderDepth;
        private SvgWindow _window;
        private GraphicsAnimationServer _animationServer;
        /// <summary>
        /// Element to node, filled by LinkNode during a build and by Bind for a handed-in tree; an
        /// element linked twice keeps only its latest node.
        /// </summary>
        private readonly Dictionary<ISvgElement, RenderingNode> _nodeMap = new Dictionary<ISvgElement, RenderingNode>();
        private RenderingNode _rootNode;
        /// <summary>
        /// Grown by InvalidateRect and passed to OnRender; Render reads it but never resets it.
        /// </summary>
        private RectangleF _invalidRect = RectangleF.Empty;
        private RenderEvent _onRender;
        /// <summary>
        /// These three targets persist between OnMouseEvent calls so that out/over, click and
        /// focusout/focusin pairs can be matched; ClearMap drops them with the tree.
        /// </summary>
        private IEventTarget _mouseOverTarget;
        private IEventTarget _mouseDownTarget;
        private IEventTarget _focusTarget;

        public GdiRenderer()
        {
        }

        public Bitmap RasterImage
        {
            get { return _rasterImage; }
            set { _rasterImage = value; }
        }

        public GraphicsWrapper GraphicsWrapper
        {
            get { return _graphicsWrapper; }
            set { _graphicsWrapper = value; }
        }

        /// <summary>Called after each (outermost) rendering, so the raster can be shown.</summary>
        public RenderEvent OnRender
        {
            get { return _onRender; }
            set { _onRender = value; }
        }

        /// <summary>The part of the canvas marked as changed since the last rendering.</summary>
        public RectangleF InvalidRect
        {
            get { return _invalidRect; }
            set { _invalidRect = value; }
        }

        public void InvalidateRect(RectangleF rect)
        {
            // Accumulates the bounding box of every rectangle marked since the field was last
            // emptied: marking (0,0,10,10) and then (20,20,5,5) gives (0,0,25,25).
            _invalidRect = _invalidRect.IsEmpty ? rect : RectangleF.Union(_invalidRect, rect);
        }

        /// <summary>The part of the canvas (in pixels) that RasterImage shows.</summary>
        public RectangleF CurrentViewBox
        {
            get { return _currentViewBox; }
            set { _currentViewBox = value; }
        }

        /// <summary>Runs the animations of the trees this renderer built.</summary>
        public GraphicsAnimationServer AnimationServer
        {
            // The server is created on first use, which is normally the first animation BuildTree
            // registers; Dispose only disposes one that exists.
            get { return _animationServer ?? (_animationServer = new GraphicsAnimationServer()); }
        }

        /// <summary>The window whose document this renderer draws.</summary>
        public SvgWindow Window
        {
            get { return _window; }
            set { _window = value; }
        }

        /// <summary>The colour a new raster is cleared to; Empty leaves it transparent.</summary>
        public Color BackColor
        {
            get { return _backColor; }
            set { _backColor = value; }
        }

        /// <summary>Creates the rendering node that belongs to an element, or null for none.</summary>
        public RenderingNode GetRenderingNode(ISvgElement element)
        {
            XmlElement xmlElement = element as XmlElement;
            // Elements that are not XmlElements, or that lie outside the SVG namespace, get no
            // node, and BuildTree then skips their whole subtree as well.
            if (xmlElement == null || xmlElement.NamespaceURI != SvgDocument.SvgNamespace)
            {
                return null;
            }
            string name = xmlElement.LocalName;
            switch (name)
            {
                case "svg": return new SvgSvg(name);
                case "g": return new SvgG(name);
                case "defs": return new SvgDefs(name);
                case "use": return new SvgUse(name);
                case "switch": return new SvgSwitch(name);
                case "a": return new SvgA(name);
                case "rect": return new SvgRectangle(name);
                case "circle": return new SvgCircle(name);
                case "ellipse": return new SvgEllipse(name);
                case "line": return new SvgLine(name);
                case "polyline": return new SvgPolyline(name);
                case "polygon": return new SvgPolygon(name);
                case "path": return new SvgPath(name);
                case "text": return new SvgTextContent(name);
                case "textPath": return new SvgTextOnPath(name);
                case "font": return new SvgFont(name);
                case "font-face": return new SvgFontFace(name);
                case "glyph": return new SvgGlyphObject(name);
                case "missing-glyph": return new SvgMissingGlyphObject(name);
                case "image": return new SvgImageElementGraphicsNode(name);
                case "animate": return new Animation.SvgAnimate(name);
                case "set": return new Animation.SvgSet(name);
                case "animateColor": return new Animation.SvgAnimateColor(name);
                case "animateTransform": return new Animation.SvgAnimateTransform(name);
                case "animateMotion": return new Animation.SvgAnimateMotion(name);
                case "mpath": return new Animation.SvgMPath(name);
                case "feBlend": return new SvgFEBlend(name);
                case "feColorMatrix": return new SvgFEColorMatrix(name);
                case "feComponentTransfer": return new SvgFEComponentTransfer(name);
                case "feFuncR": return new SvgFEFunctR(name);
                case "feFuncG": return new SvgFEFunctG(name);
                case "feFuncB": return new SvgFEFunctB(name);
                case "feFuncA": return new SvgFEFunctA(name);
                case "feComposite": return new SvgFEComposite(name);
                case "feConvolveMatrix": return new SvgFEConvolveMatrix(name);
                case "feDiffuseLighting": return new SvgFEDiffuseLighting(name);
                case "feSpecularLighting": return new SvgFESpecularLighting(name);
                case "feDistantLight": return new SvgFEDistantLight(name);
                case "fePointLight": return new SvgFEPointLight(name);
                case "feSpotLight": return new SvgFESpotLight(name);
                case "feDisplacementMap": return new SvgFEDisplacementMap(name);
                case "feFlood": return new SvgFEFlood(name);
                case "feGaussianBlur": return new SvgFEGaussianBlur(name);
                case "feImage": return new SvgFEImage(name);
                case "feMerge": return new SvgFEMerge(name);
                case "feMergeNode": return new SvgFEMergeNode(name);
                case "feMorphology": return new SvgFEMorphology(name);
                case "feOffset": return new SvgFEOffset(name);
                case "feTile": return new SvgFETile(name);
                case "feTurbulence": return new SvgFETurbulence(name);
                // The text node builds its tspan and tref children itself; gradients, patterns,
                // clip paths, markers and filters are read by their paint servers.
                case "tspan":
                case "tref":
                case "linearGradient":
                case "radialGradient":
                case "stop":
                case "pattern":
                case "clipPath":
                case "marker":
                case "filter":
                case "symbol":
                    return null;
                default:
                    // Any other SVG element, including an unknown name, gets a generic node, so
                    // the tree continues through it to its children.
                    return new SvgElementGraphicsNode(name);
            }
        }

        /// <summary>
        /// Builds the rendering tree of the document's root element. When no view box is set yet,
        /// it becomes the root's width and height.
        /// </summary>
        public RenderingNode BuildTreeFromDOM(SvgDocument document)
        {
            SvgSvgElement rootElement = document.RootElement;
            if (rootElement == null)
            {
                return null;
            }
            // The root goes through the same factory and linking as every other element before its
            // children are built below it.
            RenderingNode root = GetRenderingNode(rootElement);
            LinkNode(root, rootElement);
            BuildTree(rootElement, root);
            document.GraphicsTreeRoot = root;
            _rootNode = root;
            // An explicitly set view box is kept; otherwise, for a 300 by 200 root it becomes (0,
            // 0, 300, 200), and with a zero size it stays empty so CreateRaster falls back to a
            // 1x1 bitmap.
            if (_currentViewBox.IsEmpty)
            {
                SvgG svg = root as SvgG;
                if (svg != null && svg.Attributes.Width > 0 && svg.Attributes.Height > 0)
                {
                    _currentViewBox = new RectangleF(0, 0, svg.Attributes.Width, svg.Attributes.Height);
                }
            }
            return root;
        }

        private void LinkNode(RenderingNode node, SvgElement element)
        {
            // Attributes are copied from the element before the change handlers are attached, so
            // the node starts in step with the element and later edits reach it through
            // AttributeChange and NodeChange.
            node.SetAttributesFromDom(element);
            element.attributeChangeHandler += node.AttributeChange;
            element.elementChangeHandler += node.NodeChange;
            // DomNode is what HitTest, OnMouseEvent, FindRenderingNodesWithControl and
            // UpdateDOMTree use to get from a node back to its element.
            node.DomNode = element;
            _nodeMap[element] = node;
        }

        private void BuildTree(SvgElement element, RenderingNode parent)
        {
            foreach (XmlNode child in element.ChildNodes)
            {
                // Text, comment and other non-element children are passed over.
                SvgElement childElement = child as SvgElement;
                if (childElement == null)
                {
                    continue;
                }
                RenderingNode node = GetRenderingNode(childElement);
                if (node != null)
                {
                    // The node is attached to its parent before its own children are built, which
                    // makes the build depth-first in document order; HitTest relies on this order,
                    // treating later children as drawn on top.
                    parent.SetChildNode(node);
                    LinkNode(node, childElement);
                    BuildTree(childElement, node);
                    // An animation is registered only after its own subtree has been built and
                    // linked.
                    ISvgCommonAnimation animation = node as ISvgCommonAnimation;
                    if (animation != null)
                    {
                        AnimationServer.Add(animation);
                    }
                }
            }
        }

        /// <summary>The node BuildTreeFromDOM made for the element.</summary>
        public RenderingNode FindRenderingNode(ISvgElement element)
        {
            RenderingNode node;
            if (element != null && _nodeMap.TryGetValue(element, out node))
            {
                return node;
            }
            return null;
        }

        /// <summary>The node of the element with that id.</summary>
        public RenderingNode FindRenderingNode(string id)
        {
            // A linear scan of the map that returns the first match; if two elements share an id,
            // which one is returned depends on the dictionary's enumeration order.
            foreach (KeyValuePair<ISvgElement, RenderingNode> entry in _nodeMap)
            {
                if (entry.Key.Id == id)
                {
                    return entry.Value;
                }
            }
            return null;
        }

        public void ClearMap()
        {
            _nodeMap.Clear();
            _rootNode = null;
            // The event targets are cleared with the map so that no event goes to elements of a
            // tree that is no longer drawn.
            _mouseOverTarget = _mouseDownTarget = _focusTarget = null;
        }

        /// <summary>
        /// Takes a tree that was built before (or read back from a serialized form) as the one
        /// this renderer draws: its nodes that still have their elements are found by them again.
        /// </summary>
        public void BindDesirializedTree(RenderingNode root)
        {
            // Starting from an empty map means only nodes of this tree can be found afterwards.
            ClearMap();
            _rootNode = root;
            Bind(root);
        }

        private void Bind(RenderingNode node)
        {
            if (node == null)
            {
                return;
            }
            // Nodes without an element are still walked for their children but are not put in the
            // map; nothing is re-subscribed or re-read from the elements here.
            if (node.DomNode != null)
            {
                _nodeMap[node.DomNode] = node;
            }
            foreach (RenderingNode child in node.ChildNodesList)
            {
                Bind(child);
            }
        }

        /// <summary>The nodes below startNode (the whole tree when null) whose elements carry an embedded control (inherits).</summary>
        public void FindRenderingNodesWithControl(RenderingNode startNode, List<RenderingNode> outList)
        {
            // A null start means the current root; with no root either, nothing is added. Results
            // are appended in pre-order, parent before children, and outList is never cleared.
            RenderingNode node = startNode ?? _rootNode;
            if (node == null)
            {
                return;
            }
            XmlElement element = node.DomNode as XmlElement;
            if (element != null && element.HasAttribute("inherits"))
            {
                outList.Add(node);
            }
            foreach (RenderingNode child in node.ChildNodesList)
            {
                FindRenderingNodesWithControl(child, outList);
            }
        }

        /// <summary>Writes the attributes of the rendering nodes back into their elements.</summary>
        public void UpdateDOMTree(ISvgDocument document, RenderingNode root)
        {
            // Only the root node is called; whether its descendants are written as well is up to
            // UpdateDomElement.
            if (root != null && root.DomNode != null)
            {
                root.UpdateDomElement(root.DomNode);
            }
        }

        /// <summary>The topmost shown node under the point (x, y) of the raster, or null.</summary>
        public RenderingNode HitTest(int x, int y)
        {
            // Undoes the shift CreateRaster applies: with a view box at (100, 50), pixel (10, 10)
            // is tested as canvas point (110, 60).
            PointF point = new PointF(x + _currentViewBox.X, y + _currentViewBox.Y);
            return HitTest(_rootNode, point);
        }

        private static RenderingNode HitTest(RenderingNode node, PointF point)
        {
            // Defs and hidden graphics nodes end the search for their whole subtree, so nothing
            // inside them can be hit.
            if (node == null || node is SvgDefs || (node is GraphicsNode && !((GraphicsNode)node).IsVisible))
            {
                return null;
            }
            if (node is SvgG)
            {
                // Children are tried from last to first, so the one drawn last wins; the group
                // itself is never returned, only a child inside it.
                for (int i = node.ChildNodesList.Count - 1; i >= 0; i--)
                {
                    RenderingNode hit = HitTest(node.ChildNodesList[i], point);
                    if (hit != null)
                    {
                        return hit;
                    }
                }
                return null;
            }
            GraphicsNode graphicsNode = node as GraphicsNode;
            // Non-graphics nodes and animation nodes are never hits.
            if (graphicsNode == null || node is ISvgCommonAnimation)
            {
                return null;
            }
            if (!(node is SvgTextContent))
            {
                GraphicsPath path = graphicsNode.GetGraphicsPath();
                if (path != null)
                {
                    // The path is cloned so that moving it into canvas coordinates by the CTM
                    // leaves the node's own path untouched. IsVisible tests the filled interior,
                    // so a point that lies only on the stroke does not count.
                    using (GraphicsPath canvasPath = (GraphicsPath)path.Clone())
                    {
                        canvasPath.Transform(graphicsNode.GetCTMTransform());
                        return canvasPath.IsVisible(point) ? node : null;
                    }
                }
            }
            // Text, and any shape that has no path, fall back to the bounding rectangle.
            return node.BoundingRect.Contains(point) ? node : null;
        }

        /// <summary>
        /// Passes a mouse action on the control to the element under the mouse as DOM events:
        /// mousemove (with mouseover and mouseout when the element changes), mousedown, mouseup
        /// (and click when it is the element the button went down on), activate and focus
        /// (focusin, focusout).
        /// </summary>
        public void OnMouseEvent(string type, MouseEventArgs e)
        {
            // Hit testing runs for every type, including types the switch does not handle; a miss
            // gives a null target.
            RenderingNode hit = HitTest(e.X, e.Y);
            IEventTarget target = hit == null ? null : hit.DomNode as IEventTarget;
            switch (type)
            {
                case "mousemove":
                    // The mouseout goes to the old element with the new one as related target, and
                    // the mouseover goes to the new one with the old as related target. That is
                    // why the field is updated only after both have been sent.
                    if (target != _mouseOverTarget)
                    {
                        if (_mouseOverTarget != null)
                        {
                            _mouseOverTarget.DispatchEvent(CreateMouseEvent(EventType.MouseOut, e, target));
                        }
                        if (target != null)
                        {
                            target.DispatchEvent(CreateMouseEvent(EventType.MouseOver, e, _mouseOverTarget));
                        }
                        _mouseOverTarget = target;
                    }
                    if (target != null)
                    {
                        target.DispatchEvent(CreateMouseEvent(EventType.MouseMove, e, null));
                    }
                    break;
                case "mousedown":
                    // The pressed element is remembered even when it is null, so a later mouseup
                    // can only click the element the button went down on.
                    _mouseDownTarget = target;
                    if (target != null)
                    {
                        target.DispatchEvent(CreateMouseEvent(EventType.MouseDown, e, null));
                    }
                    break;
                case "mouseup":
                    if (target != null)
                    {
                        target.DispatchEvent(CreateMouseEvent(EventType.MouseUp, e, null));
                        // A click fires only when press and release hit the same element. The
                        // remembered target is cleared after every mouseup, whether or not
                        // anything was hit.
                        if (target == _mouseDownTarget)
                        {
                            target.DispatchEvent(CreateMouseEvent(EventType.Click, e, null));
                        }
                    }
                    _mouseDownTarget = null;
                    break;
                case "activate":
                    if (target != null)
                    {
                        // The flags given are true and true here, and true and false for the focus
                        // events below.
                        target.DispatchEvent(new Event("activate", true, true));
                    }
                    break;
                case "focus":
                    // Focus moves only when the element changes: focusout to the old element, then
                    // focusin to the new one; a null target drops focus without a focusin.
                    if (target != _focusTarget)
                    {
                        if (_focusTarget != null)
                        {
                            _focusTarget.DispatchEvent(new Event("focusout", true, false));
                        }
                        if (target != null)
                        {
                            target.DispatchEvent(new Event("focusin", true, false));
                        }
                        _focusTarget = target;
                    }
                    break;
            }
        }

        private MouseEvent CreateMouseEvent(EventType type, MouseEventArgs e, IEventTarget relatedTarget)
        {
            // Middle becomes 1, right becomes 2, and everything else, including left, no button
            // and the extra buttons, becomes 0.
            ushort button = (ushort)(e.Button == MouseButtons.Middle ? 1 : e.Button == MouseButtons.Right ? 2 : 0);
            // The same control coordinates are passed in both coordinate pairs, and the modifier
            // keys are read when the event is created rather than taken from the arguments.
            return new MouseEvent(type, true, true, _window, e.Clicks, e.X, e.Y, e.X, e.Y,
                (Control.ModifierKeys & Keys.Control) != 0, (Control.ModifierKeys & Keys.Shift) != 0,
                (Control.ModifierKeys & Keys.Alt) != 0, false, button, relatedTarget, false);
        }

        /// <summary>
        /// Renders a node. The outermost call draws on a new raster of the view box's size,
        /// shifted so the view box's corner is the raster's origin.
        /// </summary>
        public void Render(RenderingNode node)
        {
            if (node == null)
            {
                return;
            }
            // Only the outermost call replaces the wrapper and raster; nested calls coming from
            // node.Render draw into the same raster.
            if (_renderDepth == 0)
            {
                if (_graphicsWrapper != null)
                {
                    _graphicsWrapper.Dispose();
                }
                CreateRaster();
            }
            _renderDepth++;
            try
            {
                node.Render(this);
            }
            finally
            {
                _renderDepth--;
            }
            if (_renderDepth == 0 && _onRender != null)
            {
                SvgSvgElement root = node.DomNode as SvgSvgElement;
                // A root element that has its redraws suspended still gets drawn, but the listener
                // is not told.
                if (root == null || !root.RedrawSuspended)
                {
                    _onRender(_invalidRect);
                }
            }
        }

        /// <summary>Renders the node into a new bitmap covering rect (the view box when empty).</summary>
        public Bitmap Render(RenderingNode node, RectangleF rect)
        {
            if (!rect.IsEmpty)
            {
                // A given rectangle stays the view box for later renders and hit tests; an empty
                // one keeps the current view box.
                _currentViewBox = rect;
            }
            Render(node);
            // This is the renderer's own raster, which the next outermost render replaces with a
            // new bitmap.
            return _rasterImage;
        }

        /// <summary>
        /// Renders one node on its own into a new bitmap of the view box's size, with the
        /// transforms of the nodes above it, so a part of a drawing comes out where it is in
        /// the whole. The bitmap is the caller's.
        /// </summary>
        public Bitmap RenderNoSourceCopy(RenderingNode node, RectangleF boundingRect)
        {
            Bitmap oldRaster = _rasterImage;
            GraphicsWrapper oldWrapper = _graphicsWrapper;
            int oldDepth = _renderDepth;
            Bitmap result = null;
            try
            {
                // CreateRaster overwrites the raster and wrapper fields, which is why their old
                // values are saved first and put back in the finally block.
                result = CreateRaster();
                GraphicsNode parent = node.ParentNode as GraphicsNode;
                if (parent != null)
                {
                    Matrix transform = _graphicsWrapper.Transform;
                    // Prepending the parent's CTM applies it before the view-box shift, so the
                    // node lands where it lies in the whole drawing; without a graphics parent
                    // only the shift applies.
                    transform.Multiply(parent.GetCTMTransform(), MatrixOrder.Prepend);
                    _graphicsWrapper.Transform = transform;
                }
                // With the depth at 1, Render neither creates a raster nor raises OnRender,
                // because the depth drops back to 1 rather than 0.
                _renderDepth = 1;
                Render(node);
            }
            finally
            {
                if (_graphicsWrapper != null && !ReferenceEquals(_graphicsWrapper, oldWrapper))
                {
                    // Only the temporary wrapper is disposed; the bitmap it drew into is returned
                    // to the caller.
                    _graphicsWrapper.Dispose();
                }
                _rasterImage = oldRaster;
                _graphicsWrapper = oldWrapper;
                _renderDepth = oldDepth;
            }
            return result;
        }

        private Bitmap CreateRaster()
        {
            // Fractional sizes round up and anything below one pixel becomes 1: a 100.2 by 0 view
            // box gives a 101 by 1 bitmap.
            int width = Math.Max(1, (int)Math.Ceiling(_currentViewBox.Width));
            int height = Math.Max(1, (int)Math.Ceiling(_currentViewBox.Height));
            // The 32-bit ARGB format keeps an alpha channel, so uncovered pixels can stay
            // transparent.
            _rasterImage = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            _graphicsWrapper = new GraphicsWrapper(_rasterImage);
            // Empty clears to transparent black, so filters that mix colours get no white fringe.
            _graphicsWrapper.Graphics.Clear(_backColor.IsEmpty ? Color.FromArgb(0, 0, 0, 0) : _backColor);
            // Shifts canvas coordinates so the view box's corner lands at pixel (0, 0): with the
            // view box at (50, 20), canvas point (60, 25) is drawn at pixel (10, 5).
            _graphicsWrapper.TranslateTransform(-_currentViewBox.X, -_currentViewBox.Y);
            return _rasterImage;
        }

        public void Dispose()
        {
            // The raster bitmap is not disposed here, so a bitmap returned by Render stays usable
            // after the renderer is disposed.
            if (_animationServer != null)
            {
                _animationServer.Dispose();
                _animationServer = null;
            }
            if (_graphicsWrapper != null)
            {
                _graphicsWrapper.Dispose();
                _graphicsWrapper = null;
            }
        }
    }
}
