using System;
using System.Collections.Generic;
using System.Xml;

namespace Valvavel.Core.Presentation.VectorGraphics.Dom.Svg
{
    /// <summary>
    /// Creates the element class that belongs to an SVG tag.
    /// </summary>
    internal static class SvgElementFactory
    {
        /// <summary>
        /// Every entry takes the same four constructor arguments, so one delegate type covers the
        /// whole table.
        /// </summary>
        private delegate XmlElement Creator(string prefix, string localName, string ns, SvgDocument doc);

        /// <summary>
        /// Keyed by local name with the default, case-sensitive comparer, so "lineargradient" finds
        /// nothing. The namespace plays no part in the lookup: a matching local name in any
        /// namespace gets the SVG class.
        /// </summary>
        private static readonly Dictionary<string, Creator> _creators = new Dictionary<string, Creator>
        {
            { "svg", (p, l, n, d) => new SvgSvgElement(p, l, n, d) },
            { "g", (p, l, n, d) => new SvgGElement(p, l, n, d) },
            { "defs", (p, l, n, d) => new SvgDefsElement(p, l, n, d) },
            { "use", (p, l, n, d) => new SvgUseElement(p, l, n, d) },
            { "switch", (p, l, n, d) => new SvgSwitchElement(p, l, n, d) },
            { "a", (p, l, n, d) => new SvgAElement(p, l, n, d) },
            { "symbol", (p, l, n, d) => new SvgSymbolElement(p, l, n, d) },
            { "rect", (p, l, n, d) => new SvgRectElement(p, l, n, d) },
            { "circle", (p, l, n, d) => new SvgCircleElement(p, l, n, d) },
            { "ellipse", (p, l, n, d) => new SvgEllipseElement(p, l, n, d) },
            { "line", (p, l, n, d) => new SvgLineElement(p, l, n, d) },
            { "polyline", (p, l, n, d) => new SvgPolylineElement(p, l, n, d) },
            { "polygon", (p, l, n, d) => new SvgPolygonElement(p, l, n, d) },
            { "path", (p, l, n, d) => new SvgPathElement(p, l, n, d) },
            { "text", (p, l, n, d) => new SvgTextElement(p, l, n, d) },
            { "tspan", (p, l, n, d) => new SvgTSpanElement(p, l, n, d) },
            { "tref", (p, l, n, d) => new SvgTRefElement(p, l, n, d) },
            { "textPath", (p, l, n, d) => new SvgTextOnPathElement(p, l, n, d) },
            { "linearGradient", (p, l, n, d) => new SvgLinearGradientElement(p, l, n, d) },
            { "radialGradient", (p, l, n, d) => new SvgRadialGradientElement(p, l, n, d) },
            { "stop", (p, l, n, d) => new SvgStopElement(p, l, n, d) },
            { "pattern", (p, l, n, d) => new SvgPatternElement(p, l, n, d) },
            { "clipPath", (p, l, n, d) => new SvgClipPathElement(p, l, n, d) },
            { "marker", (p, l, n, d) => new SvgMarkerElement(p, l, n, d) },
            { "filter", (p, l, n, d) => new SvgFilterElement(p, l, n, d) },
            { "image", (p, l, n, d) => new SvgImageElement(p, l, n, d) },
            { "font", (p, l, n, d) => new SvgFontElement(p, l, n, d) },
            { "font-face", (p, l, n, d) => new SvgFontFaceElement(p, l, n, d) },
            { "glyph", (p, l, n, d) => new SvgGlyphElement(p, l, n, d) },
            { "missing-glyph", (p, l, n, d) => new SvgMissingGlyphElement(p, l, n, d) },
            { "animate", (p, l, n, d) => new SvgAnimateElement(p, l, n, d) },
            { "set", (p, l, n, d) => new SvgSetElement(p, l, n, d) },
            { "animateColor", (p, l, n, d) => new SvgAnimateColorElement(p, l, n, d) },
            { "animateTransform", (p, l, n, d) => new SvgAnimateTransformElement(p, l, n, d) },
            { "animateMotion", (p, l, n, d) => new SvgAnimateMotionElement(p, l, n, d) },
            { "mpath", (p, l, n, d) => new SvgMPathElement(p, l, n, d) },
            { "feBlend", (p, l, n, d) => new SVGFEBlendElement(p, l, n, d) },
            { "feColorMatrix", (p, l, n, d) => new SvgFEColorMatrixElement(p, l, n, d) },
            { "feComponentTransfer", (p, l, n, d) => new SvgFEComponentTransferElement(p, l, n, d) },
            { "feFuncR", (p, l, n, d) => new SvgFEFuncRElement(p, l, n, d) },
            { "feFuncG", (p, l, n, d) => new SvgFEFuncGElement(p, l, n, d) },
            { "feFuncB", (p, l, n, d) => new SvgFEFuncBElement(p, l, n, d) },
            { "feFuncA", (p, l, n, d) => new SvgFEFuncAElement(p, l, n, d) },
            { "feComposite", (p, l, n, d) => new SvgFECompositeElement(p, l, n, d) },
            { "feConvolveMatrix", (p, l, n, d) => new SvgFEConvolveMatrixElement(p, l, n, d) },
            { "feDiffuseLighting", (p, l, n, d) => new SvgFEDiffuseLightingElement(p, l, n, d) },
            { "feSpecularLighting", (p, l, n, d) => new SvgFESpecularLightingElement(p, l, n, d) },
            { "feDistantLight", (p, l, n, d) => new SvgFEDistantLightElement(p, l, n, d) },
            { "fePointLight", (p, l, n, d) => new SvgFEPointLightElement(p, l, n, d) },
            { "feSpotLight", (p, l, n, d) => new SvgFESpotLightElement(p, l, n, d) },
            { "feDisplacementMap", (p, l, n, d) => new SvgFEDisplacementMapElement(p, l, n, d) },
            { "feFlood", (p, l, n, d) => new SvgFEFloodElement(p, l, n, d) },
            { "feGaussianBlur", (p, l, n, d) => new SvgFEGaussianBlurElement(p, l, n, d) },
            { "feImage", (p, l, n, d) => new SVGFEImageElement(p, l, n, d) },
            { "feMerge", (p, l, n, d) => new SvgFEMergeElement(p, l, n, d) },
            { "feMergeNode", (p, l, n, d) => new SvgFEMergeNodeElement(p, l, n, d) },
            { "feMorphology", (p, l, n, d) => new SvgFEMorphologyElement(p, l, n, d) },
            { "feOffset", (p, l, n, d) => new SvgFEOffsetElement(p, l, n, d) },
            { "feTile", (p, l, n, d) => new SvgFETileElement(p, l, n, d) },
            { "feTurbulence", (p, l, n, d) => new SvgFETurbulenceElement(p, l, n, d) },
        };

        /// <summary>
        /// Returns null for a local name not in the table, and the caller decides what to build
        /// instead. A null localName throws ArgumentNullException from the dictionary lookup.
        /// </summary>
        public static XmlElement Create(string prefix, string localName, string ns, SvgDocument doc)
        {
            Creator creator;
            if (_creators.TryGetValue(localName, out creator))
            {
                return creator(prefix, localName, ns, doc);
            }
            return null;
        }
    }

    /// <summary>
    /// The zoom and redraw suspension controls of the root svg element.
    /// </summary>
    public interface ISvgSvgElement
    {
        float CurrentScale { get; set; }
        int SuspendRedraw(int maxWaitMilliseconds);
        void UnsuspendRedraw(int suspendHandleId);
    }

    public class SvgSvgElement : SvgTransformableElement, ISvgSvgElement, Events.IEventTarget
    {
        /// <summary>
        /// 1 means no zoom.
        /// </summary>
        private float _currentScale = 1;
        /// <summary>
        /// The last id handed out by SuspendRedraw. The pre-increment makes the first id 1. In the
        /// default unchecked context the counter wraps to negative values after int.MaxValue calls.
        /// </summary>
        private int _suspendHandle;
        /// <summary>
        /// The ids still open. The list is also the lock for every read and write of itself and of
        /// _suspendHandle, because timer callbacks reach it from thread-pool threads.
        /// </summary>
        private System.Collections.Generic.List<int> _suspended = new System.Collections.Generic.List<int>();

        public SvgSvgElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) { }

        /// <summary>The zoom of the whole drawing; the root rendering node scales by it.</summary>
        public float CurrentScale
        {
            get { return _currentScale; }
            set
            {
                _currentScale = value;
                // Before the graphics tree exists, or when its root is not an SvgG, only the
                // stored value changes; the getter still returns it.
                Renderer.Gdi.ContainerElements.SvgG root = OwnerDocument.GraphicsTreeRoot as Renderer.Gdi.ContainerElements.SvgG;
                if (root != null)
                {
                    // Both axes get the same factor, so zooming never distorts the aspect ratio.
                    root.ScaleX = root.ScaleY = value;
                }
            }
        }

        /// <summary>
        /// Holds redraws back until UnsuspendRedraw is called with the id given back, or until
        /// maxWaitMilliseconds pass; the DOM changes made meanwhile show in one redraw.
        /// </summary>
        public int SuspendRedraw(int maxWaitMilliseconds)
        {
            int id;
            // Incrementing and adding under one lock keeps two concurrent callers from getting the
            // same id.
            lock (_suspended)
            {
                id = ++_suspendHandle;
                _suspended.Add(id);
            }
            // The timer is declared first so the callback can reach it and dispose it. The period
            // is Infinite, so it fires once, after maxWaitMilliseconds. A value of 0 fires at
            // once, and Timeout.Infinite (-1) never fires, so only a manual UnsuspendRedraw
            // releases the id. If the id was already released by hand, the later callback finds
            // nothing to remove and draws nothing.
            System.Threading.Timer timer = null;
            timer = new System.Threading.Timer(delegate { UnsuspendRedraw(id); timer.Dispose(); }, null, maxWaitMilliseconds, System.Threading.Timeout.Infinite);
            return id;
        }

        public bool RedrawSuspended
        {
            // True while at least one suspension is open.
            get { lock (_suspended) { return _suspended.Count > 0; } }
        }

        /// <summary>Once no suspension is left, the document is drawn again.</summary>
        public void UnsuspendRedraw(int suspendHandleId)
        {
            lock (_suspended)
            {
                // Remove fails for an unknown or already released id, for example a double call or
                // the timer firing after a manual release; then nothing is drawn. While other ids
                // are still open the redraw waits too, and only releasing the last open id draws.
                if (!_suspended.Remove(suspendHandleId) || _suspended.Count > 0)
                {
                    return;
                }
            }
            // Rendering happens outside the lock, so a long render does not hold up SuspendRedraw
            // or other releases.
            SvgDocument doc = OwnerDocument;
            // Before the graphics tree is built, or while no window or renderer is attached, a
            // release draws nothing.
            if (doc.GraphicsTreeRoot != null && doc.Window != null && doc.Window.Renderer != null)
            {
                // When the release comes from the timer, this render runs on a thread-pool thread.
                doc.Window.Renderer.Render(doc.GraphicsTreeRoot);
            }
        }
    }

    public class SvgGElement : SvgTransformableElement
    {
        public SvgGElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) { }
    }

    public class SvgDefsElement : SvgTransformableElement
    {
        public SvgDefsElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) { }
    }

    public class SvgSymbolElement : SvgStyleableElement
    {
        public SvgSymbolElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) { }
    }

    public class SvgUseElement : SvgTransformableElement, ISvgURIReference
    {
        private SvgURIReference _uriReference;
        public SvgUseElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc)
        {
            _uriReference = new SvgURIReference(this);
        }

        public ISvgAnimatedString Href
        {
            get { return _uriReference.Href; }
        }

        /// <summary>The element the use element draws.</summary>
        public SvgElement ReferencedElement
        {
            // Null when the element has no xlink:href or the node found is not an SvgElement.
            get { return _uriReference.ReferencedNode as SvgElement; }
        }
    }

    public class SvgSwitchElement : SvgTransformableElement
    {
        public SvgSwitchElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) { }
    }

    public class SvgAElement : SvgTransformableElement
    {
        public SvgAElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) { }
    }

    public class SvgRectElement : SvgTransformableElement
    {
        public SvgRectElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) { }
    }

    public class SvgCircleElement : SvgTransformableElement
    {
        public SvgCircleElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) { }
    }

    public class SvgEllipseElement : SvgTransformableElement
    {
        public SvgEllipseElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) { }
    }

    public class SvgLineElement : SvgTransformableElement
    {
        public SvgLineElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) { }
    }

    public class SvgPolylineElement : SvgTransformableElement
    {
        public SvgPolylineElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) { }
    }

    public class SvgPolygonElement : SvgTransformableElement
    {
        public SvgPolygonElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) { }
    }

    public class SvgPathElement : SvgTransformableElement
    {
        public SvgPathElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) { }

        public ISvgPathSegList PathSegList
        {
            // Parses the current d attribute on every read, so each call returns a new list.
            get { return new SvgPathSegList(GetAttribute("d"), false); }
        }
    }

    public class SvgTextElement : SvgTextPositioningElement
    {
        public SvgTextElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) { }
    }

    public class SvgGradientElement : SvgStyleableElement, ISvgURIReference
    {
        private SvgURIReference _uriReference;
        public SvgGradientElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc)
        {
            _uriReference = new SvgURIReference(this);
        }

        public ISvgAnimatedString Href
        {
            get { return _uriReference.Href; }
        }

        /// <summary>The gradient this one takes unset attributes and stops from (xlink:href).</summary>
        public SvgGradientElement ReferencedElement
        {
            // Null when there is no href or the node found is not a gradient; a null ends the
            // chain walks below.
            get { return _uriReference.ReferencedNode as SvgGradientElement; }
        }

        /// <summary>The attribute, or the referenced gradient's when this one does not set it.</summary>
        public string GetInheritedAttribute(string name)
        {
            SvgGradientElement element = this;
            // Follows the href chain at most 16 gradients deep, so a cycle (a points at b, b at a)
            // ends instead of looping. Attributes set only beyond the 16th gradient are not seen.
            // Example: this gradient sets no x1 and the one it references sets x1="0.2", so "0.2"
            // is returned.
            for (int depth = 0; element != null && depth < 16; depth++)
            {
                if (element.HasAttribute(name))
                {
                    return element.GetAttribute(name);
                }
                element = element.ReferencedElement;
            }
            // No gradient in reach sets the attribute.
            return string.Empty;
        }

        /// <summary>The stops of this gradient, or of the referenced one when it has none.</summary>
        public List<SvgStopElement> Stops
        {
            get
            {
                SvgGradientElement element = this;
                // Uses the same 16-deep cap as GetInheritedAttribute.
                for (int depth = 0; element != null && depth < 16; depth++)
                {
                    // Only direct stop children count; stops nested deeper are skipped.
                    List<SvgStopElement> stops = new List<SvgStopElement>();
                    foreach (XmlNode child in element.ChildNodes)
                    {
                        if (child is SvgStopElement)
                        {
                            stops.Add((SvgStopElement)child);
                        }
                    }
                    // The first gradient in the chain that has any stop wins. Stops are never
                    // merged across the chain.
                    if (stops.Count > 0)
                    {
                        return stops;
                    }
                    element = element.ReferencedElement;
                }
                // An empty list, not null, when no gradient in reach has stops.
                return new List<SvgStopElement>();
            }
        }
    }

    public class SvgLinearGradientElement : SvgGradientElement
    {
        public SvgLinearGradientElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) { }
    }

    public class SvgRadialGradientElement : SvgGradientElement
    {
        public SvgRadialGradientElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) { }
    }

    public class SvgStopElement : SvgStyleableElement
    {
        public SvgStopElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) { }
    }

    public class SvgPatternElement : SvgStyleableElement, ISvgURIReference
    {
        private SvgURIReference _uriReference;
        public SvgPatternElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc)
        {
            _uriReference = new SvgURIReference(this);
        }

        public ISvgAnimatedString Href
        {
            get { return _uriReference.Href; }
        }
    }

    public class SvgClipPathElement : SvgTransformableElement
    {
        public SvgClipPathElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) { }
    }

    public class SvgMarkerElement : SvgStyleableElement
    {
        public SvgMarkerElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) { }

        /// <summary>markerUnits: 1 userSpaceOnUse, 2 strokeWidth (the default).</summary>
        public SvgAnimatedEnumeration MarkerUnits
        {
            // Only the exact string "userSpaceOnUse" selects user space. Unset, misspelt or
            // differently cased values all give StrokeWidth.
            get { return new SvgAnimatedEnumeration(GetAttribute("markerUnits") == "userSpaceOnUse" ? (ushort)SvgMarkerUnit.UserSpaceOnUse : (ushort)SvgMarkerUnit.StrokeWidth); }
        }
    }

    /// <summary>
    /// A fixed enumeration value; AnimVal is always BaseVal.
    /// </summary>
    public class SvgAnimatedEnumeration
    {
        private readonly ushort _value;

        public SvgAnimatedEnumeration(ushort value)
        {
            _value = value;
        }

        public ushort BaseVal { get { return _value; } }
        public ushort AnimVal { get { return _value; } }
    }

    public class SvgFilterElement : SvgStyleableElement
    {
        public SvgFilterElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) { }
    }

    public class SvgImageElement : SvgTransformableElement, ISvgURIReference
    {
        private SvgURIReference _uriReference;
        private SvgImageSource _source;
        public SvgImageElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc)
        {
            _uriReference = new SvgURIReference(this);
            _source = new SvgImageSource(this);
        }

        /// <summary>True when the image is another SVG document.</summary>
        public bool IsSvgImage { get { return _source.IsSvgImage; } }

        /// <summary>The window showing the referenced SVG document.</summary>
        public SvgWindow SvgWindow { get { return _source.SvgWindow; } }

        /// <summary>The raster picture (file or data: URI), or null.</summary>
        public System.Drawing.Bitmap Bitmap { get { return _source.Bitmap; } }

        public ISvgAnimatedString Href
        {
            get { return _uriReference.Href; }
        }
    }

    public class SvgFontElement : SvgStyleableElement, ISvgExternalResourcesRequired
    {
        public SvgFontElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) { }

        public SvgAnimatedBoolean ExternalResourcesRequired
        {
            // Only the exact lowercase "true" counts; "True" or an unset attribute gives false.
            get { return new SvgAnimatedBoolean(GetAttribute("externalResourcesRequired") == "true"); }
        }
    }

    public class SvgFontFaceElement : SvgElement
    {
        public SvgFontFaceElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) { }

        /// <summary>
        /// Reads the plain attribute only, not a style or CSS value.
        /// </summary>
        public string GetPropertyValue(string name)
        {
            return GetAttribute(name);
        }
    }

    public class SvgGlyphElement : SvgStyleableElement
    {
        public SvgGlyphElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) { }
    }

    public class SvgMissingGlyphElement : SvgGlyphElement
    {
        public SvgMissingGlyphElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) { }
    }

    public interface ISvgURIReference
    {
        ISvgAnimatedString Href { get; }
    }

    public interface ISvgAnimatedString
    {
        string BaseVal { get; set; }
        string AnimVal { get; }
    }

    /// <summary>An attribute string; the animated value is the base value.</summary>
    public class SvgAnimatedString : ISvgAnimatedString
    {
        private readonly XmlElement _owner;
        private readonly string _name;
        private readonly string _ns;

        public SvgAnimatedString(XmlElement owner, string localName, string ns)
        {
            _owner = owner;
            _name = localName;
            _ns = ns;
        }

        public string BaseVal
        {
            // With ns null the attribute is looked up by its qualified name. Otherwise it is
            // looked up by local name and namespace URI, so any prefix bound to that namespace
            // matches. The value is read from the element on every access and never cached.
            get { return _ns == null ? _owner.GetAttribute(_name) : _owner.GetAttribute(_name, _ns); }
            set
            {
                // Writing splits the same way: a namespaced write sets the attribute under that
                // namespace URI.
                if (_ns == null) _owner.SetAttribute(_name, value);
                else _owner.SetAttribute(_name, _ns, value);
            }
        }

        public string AnimVal
        {
            get { return BaseVal; }
        }
    }

    /// <summary>The xlink:href of an element and the node it points to.</summary>
    public class SvgURIReference
    {
        private readonly SvgElement _ownerElement;

        public SvgURIReference(SvgElement ownerElement)
        {
            _ownerElement = ownerElement;
        }

        public ISvgAnimatedString Href
        {
            // Matched by namespace, so the prefix used in the document does not matter. Each read
            // gives a new wrapper over the live attribute.
            get { return new SvgAnimatedString(_ownerElement, "href", SvgDocument.XLinkNamespace); }
        }

        public string AbsoluteUri
        {
            get { return _ownerElement.ResolveUri(_ownerElement.GetAttribute("xlink:href")); }
        }

        public XmlNode ReferencedNode
        {
            get
            {
                string href = _ownerElement.GetAttribute("xlink:href");
                // An empty href, or an element outside any document, gives null without a lookup.
                if (string.IsNullOrEmpty(href) || _ownerElement.OwnerDocument == null)
                {
                    return null;
                }
                // The href goes through ResolveUri before the document lookup.
                return _ownerElement.OwnerDocument.GetNodeByUri(_ownerElement.ResolveUri(href));
            }
        }
    }
}
