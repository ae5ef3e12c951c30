using System;
using System.IO;
using System.Xml;

namespace Valvavel.Core.Presentation.VectorGraphics.Dom.Svg
{
    public delegate void NodeChangeHandler(object src, XmlNodeChangedEventArgs args);

    /// <summary>
    /// The SVG document: an XmlDocument that creates one element class per SVG tag, resolves
    /// references (#id and file#id) and passes DOM changes on to the elements' change handlers
    /// unless it is Static.
    /// </summary>
    public class SvgDocument : Css.CssXmlDocument, ISvgDocument
    {
        public const string SvgNamespace = "http://www.w3.org/2000/svg";
        public const string XLinkNamespace = "http://www.w3.org/1999/xlink";

        private SvgWindow _window;
        private bool _static;
        private Rendering.RenderingNode _graphicsTreeRoot;
        private XmlNamespaceManager _namespaceManager;
        private string _url = string.Empty;
        private Smil.TimeContainer _documentTime = new Smil.TimeContainer();

        public SvgDocument(SvgWindow window)
        {
            _window = window;
            if (_window != null)
            {
                _window.Document = this;
            }
            this.PreserveWhitespace = true;
            this.XmlResolver = null;
            this.NodeInserted += new XmlNodeChangedEventHandler(OnNodeChanged);
            this.NodeRemoved += new XmlNodeChangedEventHandler(OnNodeChanged);
            this.NodeChanged += new XmlNodeChangedEventHandler(OnNodeChanged);
        }

        /// <summary>
        /// While true, DOM changes are not passed on to the rendering nodes.
        /// </summary>
        public bool Static
        {
            get { return _static; }
            set { _static = value; }
        }

        /// <summary>The root of the rendering tree last built from this document.</summary>
        public Rendering.RenderingNode GraphicsTreeRoot
        {
            get { return _graphicsTreeRoot; }
            set { _graphicsTreeRoot = value; }
        }

        public SvgWindow Window
        {
            get { return _window; }
        }

        public Views.IAbstractView DefaultView
        {
            get { return _window; }
        }

        public string Url
        {
            get { return _url; }
        }

        /// <summary>Where the document came from: references in it resolve against this.</summary>
        public override string BaseURI
        {
            get { return _url; }
        }

        /// <summary>The document's clock; its animations run on it.</summary>
        public Smil.TimeContainer DocumentTime
        {
            get { return _documentTime; }
        }

        public XmlNamespaceManager NamespaceManager
        {
            get
            {
                if (_namespaceManager == null)
                {
                    // Created once, on first use, over this document's NameTable. The svg and
                    // xlink prefixes serve XPath queries whatever prefixes the file uses.
                    _namespaceManager = new XmlNamespaceManager(this.NameTable);
                    _namespaceManager.AddNamespace("svg", SvgNamespace);
                    _namespaceManager.AddNamespace("xlink", XLinkNamespace);
                }
                return _namespaceManager;
            }
        }

        public SvgSvgElement RootElement
        {
            get { return this.DocumentElement as SvgSvgElement; }
        }

        /// <summary>
        /// Number of font-face elements in the document (fonts defined inside the SVG).
        /// </summary>
        public int FontFaceCount
        {
            get { return this.GetElementsByTagName("font-face", SvgNamespace).Count; }
        }

        /// <summary>
        /// Loads an SVG file, or a document from a web address; an empty name loads nothing (the
        /// document stays empty).
        /// </summary>
        public override void Load(string filename)
        {
            if (string.IsNullOrEmpty(filename))
            {
                return;
            }
            Uri uri;
            if (Uri.TryCreate(filename, UriKind.Absolute, out uri))
            {
                if (!uri.IsFile)
                {
                    System.Net.WebResponse response = new Net.ExtendedHttpWebRequestCreator().Create(uri).GetResponse();
                    Load(response.GetResponseStream());
                    // Url changes only after the response has loaded, so a failed request or parse
                    // leaves it as it was.
                    _url = uri.AbsoluteUri;
                    return;
                }
                filename = uri.LocalPath;
            }
            // Relative names resolve against the working directory. Url is set before the read, so
            // it names the new file even if reading throws.
            _url = new Uri(Path.GetFullPath(filename)).AbsoluteUri;
            bool oldStatic = _static;
            // Parsing inserts every node. With Static set, OnNodeChanged drops those events, so no
            // handler runs during the load, and the finally restores the earlier value even when
            // parsing throws.
            _static = true;
            try
            {
                using (XmlReader reader = CreateReader(File.OpenRead(filename)))
                {
                    base.Load(reader);
                }
            }
            finally
            {
                _static = oldStatic;
            }
        }

        public override void Load(Stream inStream)
        {
            bool oldStatic = _static;
            _static = true;
            try
            {
                using (XmlReader reader = CreateReader(inStream))
                {
                    base.Load(reader);
                }
            }
            finally
            {
                _static = oldStatic;
            }
        }

        public override void LoadXml(string xml)
        {
            Load(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(xml)));
        }

        private static XmlReader CreateReader(Stream stream)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            // A DOCTYPE is skipped rather than rejected, so no DTD declares id attributes, which
            // is why GetElementById searches by attribute.
            settings.DtdProcessing = DtdProcessing.Ignore;
            settings.XmlResolver = null;
            // Disposing the reader also closes the stream, so a stream handed to Load(Stream) is
            // closed afterwards.
            settings.CloseInput = true;
            return XmlReader.Create(stream, settings);
        }

        public override XmlAttribute CreateAttribute(string prefix, string localName, string namespaceURI)
        {
            return new Attribute(prefix, localName, namespaceURI, this);
        }

        public override XmlElement CreateElement(string prefix, string localName, string namespaceURI)
        {
            // Only SVG-namespace elements become SvgElement instances, and a tag the factory does
            // not know still gets one, so it raises change events. Elements of other namespaces
            // get none.
            if (namespaceURI == SvgNamespace)
            {
                XmlElement element = SvgElementFactory.Create(prefix, localName, namespaceURI, this);
                if (element != null)
                {
                    return element;
                }
                return new SvgElement(prefix, localName, namespaceURI, this);
            }
            return base.CreateElement(prefix, localName, namespaceURI);
        }

        /// <summary>
        /// Finds an element by its id attribute; the document has no DTD that marks ids.
        /// </summary>
        public override XmlElement GetElementById(string elementId)
        {
            // The id goes inside a single-quoted XPath literal, and a quote would end that literal
            // early. Ids with a quote, like empty ones, therefore find nothing.
            if (string.IsNullOrEmpty(elementId) || elementId.IndexOf('\'') >= 0)
            {
                return null;
            }
            // The whole document is searched, and if ids repeat, the first match in document order
            // wins.
            return this.SelectSingleNode("//*[@id='" + elementId + "']") as XmlElement;
        }

        /// <summary>
        /// Resolves "#id", "url(#id)" and "file.svg#id" references. An other document is loaded
        /// from its file; its node is returned, or its root element when no fragment is given.
        /// </summary>
        public XmlNode GetNodeByUri(string absoluteUrl)
        {
            if (string.IsNullOrEmpty(absoluteUrl))
            {
                return null;
            }
            string uri = absoluteUrl.Trim();
            // For example, "url( #grad )" becomes "#grad", giving fragment "grad" and an empty
            // location.
            if (uri.StartsWith("url(") && uri.EndsWith(")"))
            {
                uri = uri.Substring(4, uri.Length - 5).Trim();
            }
            string fragment = string.Empty;
            string location = uri;
            int hashPos = uri.IndexOf('#');
            if (hashPos >= 0)
            {
                fragment = uri.Substring(hashPos + 1);
                location = uri.Substring(0, hashPos);
            }
            // An empty location, the exact Url, or a relative one resolving to it all mean this
            // document. With no fragment the root element is returned.
            if (location.Length == 0 || location == _url || IsSameDocument(location))
            {
                return fragment.Length > 0 ? GetElementById(fragment) : this.DocumentElement;
            }

            Uri docUri;
            if (!Uri.TryCreate(location, UriKind.Absolute, out docUri))
            {
                if (_url.Length == 0 || !Uri.TryCreate(new Uri(_url), location, out docUri))
                {
                    return null;
                }
            }
            // Only existing local files are followed, so web references to other documents yield
            // null.
            if (!docUri.IsFile || !File.Exists(docUri.LocalPath))
            {
                return null;
            }
            // Each call loads a new, window-less document, and nothing is cached. It is made
            // Static afterwards so later edits to it raise no change events.
            SvgDocument other = new SvgDocument(null);
            other.Load(docUri.LocalPath);
            other.Static = true;
            return fragment.Length > 0 ? other.GetElementById(fragment) : other.DocumentElement;
        }

        private bool IsSameDocument(string location)
        {
            if (_url.Length == 0)
            {
                return false;
            }
            Uri docUri;
            return Uri.TryCreate(new Uri(_url), location, out docUri) && docUri.AbsoluteUri == _url;
        }

        /// <summary>
        /// Attribute changes go to the owner element's attributeChangeHandler, other changes to
        /// the parent element's elementChangeHandler.
        /// </summary>
        private void OnNodeChanged(object sender, XmlNodeChangedEventArgs e)
        {
            if (_static)
            {
                return;
            }
            if (e.Node is XmlAttribute)
            {
                // Attribute events carry the element as parent, and failing that the attribute's
                // OwnerElement is used. Attributes on non-SVG elements raise nothing.
                SvgElement owner = (e.NewParent ?? e.OldParent) as SvgElement;
                if (owner == null)
                {
                    owner = ((XmlAttribute)e.Node).OwnerElement as SvgElement;
                }
                if (owner != null)
                {
                    owner.OnAttributeChange(e.Node, e);
                }
            }
            else
            {
                XmlNode parent = e.NewParent ?? e.OldParent ?? e.Node.ParentNode;
                XmlAttribute attribute = parent as XmlAttribute;
                if (attribute != null)
                {
                    // An attribute's value changes through its text child: it is passed on as a
                    // change of the attribute.
                    SvgElement attributeOwner = attribute.OwnerElement as SvgElement;
                    if (attributeOwner != null)
                    {
                        // The new args name the attribute, give its owner as old and new parent,
                        // and carry the text node's old and new values as a Change.
                        attributeOwner.OnAttributeChange(attribute, new XmlNodeChangedEventArgs(attribute,
                            attributeOwner, attributeOwner, e.OldValue, e.NewValue, XmlNodeChangedAction.Change));
                    }
                    return;
                }
                // Text and CDATA changes only reach their parent element, never the element-itself
                // fallback below.
                if (e.Node is XmlText || e.Node is XmlCDataSection)
                {
                    SvgElement textParent = parent as SvgElement;
                    if (textParent != null)
                    {
                        textParent.OnElementChange(e.Node, e);
                    }
                    return;
                }
                SvgElement parentElement = parent as SvgElement;
                if (parentElement != null)
                {
                    parentElement.OnElementChange(e.Node, e);
                }
                else if (e.Action == XmlNodeChangedAction.Change && e.Node is SvgElement)
                {
                    ((SvgElement)e.Node).OnElementChange(e.Node, e);
                }
            }
        }
    }
}
