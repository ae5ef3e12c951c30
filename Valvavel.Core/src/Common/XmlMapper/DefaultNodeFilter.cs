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
	public class DefaultNodeFilter : INodeFilter {

		string _nodeName;
		StringComparison _comparisonType;
		bool _invertMatch;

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
		/// Standard constructor
		/// </summary>	
		/// <param name="nodeName">The name of the node to apply the filter on</param>	
		/// <remarks>
		/// Node names are case-insensitive by default
		/// </remarks>	
		public DefaultNodeFilter(string nodeName) : this(nodeName, StringComparison.InvariantCultureIgnoreCase) {}

		/// <summary>	
		/// Alternative constructor
		/// </summary>	
		/// <param name="nodeName">The name of the node to apply the filter on</param>	
		/// <param name="comparisonType">The way to compare node names</param>	
		public DefaultNodeFilter(string nodeName, StringComparison comparisonType): this(nodeName, comparisonType, false) {}

		/// <summary>	
		/// Alternative constructor
		/// </summary>	
		/// <param name="nodeName">The name of the node to apply the filter on</param>	
		/// <param name="comparisonType">The way to compare node names</param>	
		/// <param name="invertMatch">True to invert the filter, False to apply it normally</param>	
		public DefaultNodeFilter(string nodeName, StringComparison comparisonType, bool invertMatch) {
			// A null node name never equals a local name, so every node but the root is processed
			// unless InvertMatch is set.
			_nodeName = nodeName;
			_comparisonType = comparisonType;
			_invertMatch = invertMatch;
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
			// The document element always gets ProcessAll, whatever the name or InvertMatch, so
			// the walk can reach its children. A node with no owner document fails here.
			if (Object.ReferenceEquals(node, node.OwnerDocument.DocumentElement)) {
				return NodeFilterResult.ProcessAll;
			}
			// Not inverted, a name match means DontProcessNode. Inverted, only matching nodes are
			// processed. With "item", an <item> node is skipped unless InvertMatch is set.
			if (node.LocalName.Equals(_nodeName, _comparisonType) != _invertMatch) {
				return NodeFilterResult.DontProcessNode;
			}
			return NodeFilterResult.ProcessAll;
		}
		
	}
}
