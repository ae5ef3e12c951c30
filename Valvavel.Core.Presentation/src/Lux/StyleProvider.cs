using System;
using System.Collections.Generic;
using System.Xml;
using System.Collections;

using Valvavel.Core.Common.XmlMapper;

namespace Valvavel.Core.Presentation.Lux
{
    /// <summary>
    /// <para>
    /// Styles are named objects, which will be looked up by their names and delivered to the requesting program part on a specific request.
    /// Styles are defined in a <b>style definition documents</b>, which are <see cref="XmlDocument">XmlDocuments</see>, which must comply 
    /// to a special schema, which is described in the corresponding files format documentation section in this documentation.
    /// </para>
    /// <para>
    /// Style providers can be connected together by merging multiple style providers into a single one, by using the 
    /// <see cref="StyleProvider.MergeProvider(IStyleProviderService)">MergeProvider</see> members. This way program parts can use GUId to define their application
    /// styles and merge them with existing styles of for example a skinning mechanism or merge them with
    /// style documents from the outside world.
    /// </para>
    /// </summary>
    public class StyleProvider : IStyleProviderService, IEnumerable<IStyle>
    {
        #region Static Data

        /// <summary>
        /// This is read on every ParseStyleDocument call, so changing it affects documents parsed
        /// later, including in existing providers.
        /// </summary>
        private static bool _lazyStyleParsing = true;
        #endregion

        #region Nested type: StyleNodeInfo

        /// <summary>
        /// Holds one style element until it is needed. After processing, the node and deserializer
        /// are released unless the style is marked Copy.
        /// </summary>
        private class StyleNodeInfo
        {
            #region Instance Data

            private bool _copy;
            private IDeserializer _deserializer;
            private IStyle _processedStyle;
            private string _styleName;
            private XmlElement _styleNode;
            private string _xPath;

            #endregion

            #region StyleNodeInfo Interface

            public StyleNodeInfo(
                string styleName,
                XmlElement styleNode,
                IDeserializer deserializer)
            {
                if (String.IsNullOrEmpty(styleName))
                    throw new ArgumentNullException("styleName");
                if (styleNode == null)
                    throw new ArgumentNullException("styleNode");
                if (deserializer == null)
                    throw new ArgumentNullException("deserializer");

                _styleName = styleName;
                _styleNode = styleNode;
                _deserializer = deserializer;
                _xPath = XmlMapperBase.GetNodeInformation(_styleNode);
            }
            public string StyleName
            {
                get { return _styleName; }
            }
            public IStyle Style
            {
                get
                {
                    // Processing happens on every access. A Copy style is rebuilt each time, so
                    // callers can change it without affecting others.
                    ProcessStyleNode();

                    return _processedStyle;
                }
            }
            public bool Copy
            {
                get { return _copy; }
                set { _copy = value; }
            }
            /// <summary>
            /// Copy styles never count as processed, so each request creates a fresh object.
            /// </summary>
            public bool Processed
            {
                get
                {
                    if (Copy)
                        return false;

                    return (_processedStyle != null);
                }
            }
            public string XPath
            {
                get { return _xPath; }
            }

            #endregion

            #region Support methods

            public void ProcessStyleNode()
            {
                if (Processed)
                    return;

                IParsingContext context;

                Object result = _deserializer.CreateObject(_styleNode,null,null,out context);

                // Copy is read only from the concrete Style class. Other IStyle implementations
                // are built once.
                _processedStyle = result as IStyle;

                if (_processedStyle == null)
                    throw new StyleException(
                        Res.String["Styles.Error.InvalidStyleNode",
                        XmlMapperBase.GetNodeInformation(_styleNode), _styleName]);

                Style dynamicStyle = result as Style;
                if (dynamicStyle != null)
                    Copy = dynamicStyle.Copy;

                if (!Copy)
                {
                    // These references are dropped only after Copy is known. A Copy style still
                    // needs both to rebuild itself.
                    _styleNode = null;
                    _deserializer = null;
                }
            }
            #endregion
        }

        #endregion

        #region Instance Data

        private Dictionary<string, StyleNodeInfo> _styles = new Dictionary<string, StyleNodeInfo>();
        private Dictionary<string, IStyle> _additionalMergedStyles = new Dictionary<string, IStyle>();

        #endregion

        #region StyleProvider Interface

        /// <summary>
        /// Gets and sets the default parsing order for styles. Setting this property to <c>true</c> causes all
        /// new created style providers to load their styles in a lazy manner. This means that they will
        /// only be loaded once the are accessed. Performance might be increased by using the lazy approach. Setting
        /// this property to <c>false</c> causes all style providers to parse their styles immediately once a
        /// style definition file is given. The default value for this property is <c>true</c>.
        /// </summary>
        public static bool LazyStyleParsing
        {
            get { return _lazyStyleParsing; }
            set { _lazyStyleParsing = value; }
        }
        /// <summary>
        /// Parses the <paramref name="styleDocument">style document</paramref> and adds all styles that are 
        /// defined in the document to this instance. If lazy style parsing is enabled, the styles that are defined
        /// in the document are parsed once they are accessed using the <see cref="this[String]">indexer</see>.
        /// </summary>
        public virtual void ParseStyleDocument(XmlDocument styleDocument)
        {
            if (styleDocument == null)
                throw new ArgumentNullException("styleDocument");

            LuxDeserializer deserializer = new LuxDeserializer();
            // Resource links are processed in style documents, so resource tags inside styles can
            // be resolved. Style links and nested styles are not processed.
            deserializer.ProcessResourceLinks = true;
            deserializer.ProcessStyleLinks = false;
            deserializer.ProcessStyles = false;

            // Pre-Process document to pull some stuff like AutoLoad properties for schemata up-to-date
            deserializer.PreProcessDocument(styleDocument);

            XmlElement styleDocumentElement = styleDocument.DocumentElement;

            if ((styleDocumentElement.NamespaceURI != LuxDeserializer.SpecialNamespace) || (styleDocumentElement.LocalName != "Styles"))
                throw new StyleException(
                    Res.String["Styles.Error.InvalidStyleDefinitionDocument", styleDocument.BaseURI]);
            // Unlike resource documents, whitespace nodes are not skipped here. Any text or
            // whitespace child makes the document invalid.
            foreach (XmlNode node in styleDocumentElement.ChildNodes)
            {
                // Comments are omitted
                if (node.NodeType == XmlNodeType.Comment)
                    continue;

                if (node.NodeType != XmlNodeType.Element)
                    throw new StyleException(
                            Res.String["Styles.Error.InvalidStyleDefinitionDocument", styleDocument.BaseURI]);

                XmlAttribute nameAttribute = node.Attributes["Name"];
                XmlElement element = (XmlElement)node;
                // The name must be an attribute with no namespace. A namespaced Name attribute is
                // treated as missing.
                if ((nameAttribute == null) || (!String.IsNullOrEmpty(nameAttribute.NamespaceURI)))
                    throw new StyleException(
                        Res.String["Styles.Error.StyleWithNoName", XmlMapperBase.GetNodeInformation(element)]);

                StyleNodeInfo info = new StyleNodeInfo(nameAttribute.Value, element, deserializer);

                // Names must be unique across native and merged styles. A duplicate throws, and
                // earlier entries of this document stay registered.
                ThrowExceptionOnDuplicateStyle(this, info.StyleName, info.XPath);

                _styles[info.StyleName] = info;

                // In eager mode each style is built as soon as it is read, so an error in any
                // style surfaces from this call.
                if (!LazyStyleParsing)
                    info.ProcessStyleNode();
            }
        }
        #endregion

        #region IStyleProviderService Members
        /// <summary>
        /// Implements <see cref="IStyleProviderService">IStyleProviderService</see>.<see cref="IStyleProviderService.this [String]">this [String]</see>.
        /// </summary>
        public IStyle this[string styleName]
        {
            get
            {
                StyleNodeInfo info = null;
                IStyle style = null;

                // Native entries are checked first. The merged dictionary is consulted only when
                // the name is not found among them.
                if (!_styles.TryGetValue(styleName, out info)
                    && !_additionalMergedStyles.TryGetValue(styleName, out style))
                    throw new StyleException(
                        Res.String["Styles.Error.NoSuchStyle", styleName]);

                if (style != null)
                    return style;

                return info.Style;
            }
        }
        /// <summary>
        /// Implements <see cref="IStyleProviderService">IStyleProviderService</see>.<see cref="IStyleProviderService.MergeProvider(IStyleProviderService)">MergeProvider(IStyleProviderService)</see>.
        /// </summary>
        public void MergeProvider(IStyleProviderService provider)
        {
            MergeProviders(provider, this);
        }
        /// <summary>
        /// Implements <see cref="IStyleProviderService">IStyleProviderService</see>.<see cref="IStyleProviderService.MergeProvider(IEnumerable&lt;IStyleProviderService&gt;)">MergeProvider(IEnumerable&lt;IStyleProviderService&gt;)</see>.
        /// </summary>
        public void MergeProvider(IEnumerable<IStyleProviderService> providers)
        {
            foreach (IStyleProviderService provider in providers)
                MergeProviders(provider, this);
        }

        /// <summary>
        /// Returns an enumerator over all styles that are registered in this provider.
        /// </summary>
        public IEnumerator<IStyle> GetEnumerator()
        {
            // Copy a list of all styles
            List<IStyle> copy = new List<IStyle>();
            // Enumerating forces every lazy style to be processed. Copy styles are rebuilt for
            // each enumeration.
            foreach (StyleNodeInfo info in _styles.Values)
                copy.Add(info.Style);
            foreach (IStyle style in _additionalMergedStyles.Values)
                copy.Add(style);

            return copy.GetEnumerator();
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            // Copy a list of all styles
            List<IStyle> copy = new List<IStyle>();
            foreach (StyleNodeInfo info in _styles.Values)
                copy.Add(info.Style);
            foreach (IStyle style in _additionalMergedStyles.Values)
                copy.Add(style);

            return copy.GetEnumerator();
        }
        #endregion

        #region MergeSupport
        private static void MergeProviders(IStyleProviderService source, StyleProvider target)
        {
            StyleProvider p = source as StyleProvider;

            // A provider of the same class hands over its node infos, so both providers share the
            // same lazy or processed state.
            if (p != null)
            {
                // We are allowed to retrieve the styles of this provider unprocessed from the nodes
                foreach (StyleNodeInfo info in p._styles.Values)
                {
                    // A duplicate name throws partway through the merge. Entries merged before it
                    // remain in the target.
                    ThrowExceptionOnDuplicateStyle(target, info.StyleName, info.XPath);
                    target._styles[info.StyleName] = info;
                }
            }
            else
                // We obviously do not know anything about the provider, so simply enumerate it and collect
                // its styles.
                foreach (IStyle style in source)
                {
                    // No node location is known for foreign styles, so the error message gets an
                    // empty location.
                    ThrowExceptionOnDuplicateStyle(target, style.Name, string.Empty);
                    target._additionalMergedStyles[style.Name] = style;
                }
        }
        private static void ThrowExceptionOnDuplicateStyle(StyleProvider provider, string styleName, string xPathInfo)
        {
            if (provider._styles.ContainsKey(styleName))
                throw new StyleException(Res.String["Styles.Error.DuplicateStyleName", xPathInfo, styleName]);
            if (provider._additionalMergedStyles.ContainsKey(styleName))
                throw new StyleException(Res.String["Styles.Error.DuplicateStyleName", xPathInfo, styleName]);
        }
        #endregion
    }
}
