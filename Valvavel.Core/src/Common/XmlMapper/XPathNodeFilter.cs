namespace Valvavel.Core.Common.XmlMapper {
	using System;
	using System.Xml;
	

	/// <summary>	
	/// Standard node filter implementation	
	/// </summary>	
	/// <remarks>
	/// This filter won't process the root node. To make processing of the root node possible create a custom
	/// implementation of this filter.
	/// </remarks>	
	public class XPathNodeFilter : INodeFilter {

		string _nodePath;
		bool _invertMatch;
		XmlNamespaceManager _manager;

		/// <summary>	
		/// Specifies if the filter should be applied normally or if it should be inverted
		/// </summary>	
		/// <value>
		/// True if the filter should be inverted, False (default) if it should be applied normally.
		/// </value>
		public bool InvertMatch {
			get { return _invertMatch; }
			set { _invertMatch = value; }
		}

		/// <summary>	
		/// Creates an instance of the <see cref="XPathNodeFilter"/> class.	
		/// </summary>	
		/// <param name="nodePath">The XPath value to apply the filter on</param>	
		public XPathNodeFilter(string nodePath) : this(nodePath, null) {}

		/// <summary>	
		/// Creates an instance of the <see cref="XPathNodeFilter"/> class.	
		/// </summary>	
		/// <param name="nodePath">The XPath value to apply the filter on</param>	
		/// <param name="manager">The namespace manager to use to select the node</param>	
		public XPathNodeFilter(string nodePath, XmlNamespaceManager manager): this(nodePath, manager, false) {}

		/// <summary>	
		/// Creates an instance of the <see cref="XPathNodeFilter"/> class.	
		/// </summary>	
		/// <param name="nodePath">The XPath value to apply the filter on</param>	
		/// <param name="invertMatch">True to invert the filter, False to apply it normally</param>	
		/// <param name="manager">The namespace manager to use to select the node</param>	
		public XPathNodeFilter(string nodePath, XmlNamespaceManager manager, bool invertMatch) {
			_nodePath = nodePath;
			_invertMatch = invertMatch;
			_manager = manager;
		}
		
		/// <summary>	
		/// Applies the filter to a node
		/// </summary>	
		/// <param name="node">The XML node</param>	
		/// <returns>Result of the filter application (Full-Process-Processed or Don't Process)</returns>	
		public virtual NodeFilterResult FilterNode(XmlNode node) {
			if (node == null) {
				throw new ArgumentNullException("node");
			}
			XmlDocument doc = node.OwnerDocument;
			// The document element always gets ProcessAll, even if the path selects it and even
			// with InvertMatch set.
			if (Object.ReferenceEquals(node, doc.DocumentElement)) {
				return NodeFilterResult.ProcessAll;
			}
			XmlNodeList nodes;
			if (_manager != null) {
				// The path is run from the document element for every node filtered, so the cost
				// grows with document size times node count. Prefixed paths need the manager, or
				// selection throws.
				nodes = doc.DocumentElement.SelectNodes(_nodePath, _manager);
			}
			else {
				nodes = doc.DocumentElement.SelectNodes(_nodePath);
			}
			// A match is by node identity, not by equal content, so a node from another document
			// never matches.
			foreach (XmlNode match in nodes) {
				if (Object.ReferenceEquals(match, node)) {
					if (_invertMatch) {
						return NodeFilterResult.ProcessAll;
					}
					else {
						return NodeFilterResult.DontProcessNode;
					}
				}
			}
			// No selected node is this node, so the result is the reverse of the match case:
			// processed unless inverted.
			if (_invertMatch) {
				return NodeFilterResult.DontProcessNode;
			}
			else {
				return NodeFilterResult.ProcessAll;
			}
		}

	}
}
