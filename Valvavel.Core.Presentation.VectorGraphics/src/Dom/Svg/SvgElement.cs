using System;
using System.Xml;
using Valvavel.Core.Presentation.VectorGraphics.Dom;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Events;

namespace Valvavel.Core.Presentation.VectorGraphics.Dom.Svg
{
    public interface ISvgElement
    {
        string Id { get; set; }
        string GetAttribute(string name);
        void SetAttribute(string name, string value);
        XmlNodeList ChildNodes { get; }
        SvgDocument OwnerDocument { get; }
    }

    public interface ISvgDocument : Views.IDocumentView
    {
        SvgSvgElement RootElement { get; }
    }

    /// <summary>
    /// Base of every SVG element. The rendering nodes listen to attributeChangeHandler and
    /// elementChangeHandler, which SvgDocument raises.
    /// </summary>
    public class SvgElement : XmlElement, ISvgElement, IXmlElement, IEventTargetSupport
    {
        /// <summary>
        /// These are raised only through OnAttributeChange and OnElementChange, which SvgDocument
        /// calls unless it is Static.
        /// </summary>
        public event NodeChangeHandler attributeChangeHandler;
        public event NodeChangeHandler elementChangeHandler;

        private EventTarget _eventTarget;

        public SvgElement(string prefix, string localname, string ns, SvgDocument doc)
            : base(prefix, localname, ns, doc)
        {
        }

        public new SvgDocument OwnerDocument
        {
            get { return base.OwnerDocument as SvgDocument; }
        }

        public string Id
        {
            // An element without an id attribute yields an empty string, not null.
            get { return GetAttribute("id"); }
            set { SetAttribute("id", value); }
        }

        /// <summary>The element's instance in a use element's tree; the DOM keeps none of its own.</summary>
        public ISvgElement ElementInstance
        {
            get { return null; }
        }

        public EventTarget EventTarget
        {
            // The target is created on first use, so elements without listeners hold none.
            get { return _eventTarget ?? (_eventTarget = new EventTarget(this)); }
        }

        public void AddEventListener(string type, EventListener listener, bool useCapture)
        {
            EventTarget.AddEventListener(type, listener, useCapture);
        }

        public void RemoveEventListener(string type, EventListener listener, bool useCapture)
        {
            EventTarget.RemoveEventListener(type, listener, useCapture);
        }

        public bool DispatchEvent(IEvent evt)
        {
            return EventTarget.DispatchEvent(evt);
        }

        /// <summary>Renders the element's node onto the renderer's raster, which then holds its current picture.</summary>
        public void CacheRenderingRegion(Rendering.ISvgRenderer renderer)
        {
            // Only a GdiRenderer does anything, and any other renderer is ignored.
            Renderer.Gdi.GdiRenderer gdiRenderer = renderer as Renderer.Gdi.GdiRenderer;
            if (gdiRenderer != null)
            {
                gdiRenderer.Render(gdiRenderer.FindRenderingNode(this));
            }
        }

        internal void OnAttributeChange(XmlNode src, XmlNodeChangedEventArgs args)
        {
            // The handler is copied to a local so an unsubscribe between the check and the call
            // cannot leave it null.
            NodeChangeHandler handler = attributeChangeHandler;
            if (handler != null)
            {
                handler(src, args);
            }
        }

        internal void OnElementChange(XmlNode src, XmlNodeChangedEventArgs args)
        {
            NodeChangeHandler handler = elementChangeHandler;
            if (handler != null)
            {
                handler(src, args);
            }
        }

        /// <summary>
        /// xlink:href and the other attributes in "prefix:name" form are read by their namespace,
        /// whatever prefix the file gives it.
        /// </summary>
        public override string GetAttribute(string name)
        {
            // The literal name is tried first. Otherwise "xlink:href" is read as href in the xlink
            // namespace, so a file that binds that namespace to "xl" still matches.
            if (name != null && name.StartsWith("xlink:") && !HasAttribute(name))
            {
                return base.GetAttribute(name.Substring(6), SvgDocument.XLinkNamespace);
            }
            return base.GetAttribute(name);
        }

        public override bool HasAttribute(string name)
        {
            if (base.HasAttribute(name))
            {
                return true;
            }
            if (name != null && name.StartsWith("xlink:"))
            {
                // This mirrors GetAttribute, so both agree on prefixed xlink names.
                return base.HasAttribute(name.Substring(6), SvgDocument.XLinkNamespace);
            }
            return false;
        }

        /// <summary>
        /// Resolves a reference against the document's location. Fragment-only references stay as
        /// they are.
        /// </summary>
        public string ResolveUri(string uri)
        {
            if (string.IsNullOrEmpty(uri))
            {
                return string.Empty;
            }
            uri = uri.Trim();
            if (uri.StartsWith("url(") && uri.EndsWith(")"))
            {
                uri = uri.Substring(4, uri.Length - 5).Trim();
            }
            // Fragment-only references stay relative, and GetNodeByUri treats an empty location as
            // the same document.
            if (uri.StartsWith("#"))
            {
                return uri;
            }
            Uri absolute;
            if (Uri.TryCreate(uri, UriKind.Absolute, out absolute))
            {
                return absolute.AbsoluteUri;
            }
            string baseUrl = OwnerDocument != null ? OwnerDocument.Url : string.Empty;
            if (baseUrl.Length > 0 && Uri.TryCreate(new Uri(baseUrl), uri, out absolute))
            {
                return absolute.AbsoluteUri;
            }
            // With no document Url, a relative reference resolves against the working directory,
            // so "pic.png" becomes a file URI there.
            return new Uri(System.IO.Path.GetFullPath(uri)).AbsoluteUri;
        }
    }
}
