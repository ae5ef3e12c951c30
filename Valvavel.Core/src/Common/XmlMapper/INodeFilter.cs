using System;
using System.Xml;

namespace Valvavel.Core.Common.XmlMapper
{	
	/// <summary>
	/// Values are bit flags and may be combined, for example DontProcessNode | DontProcessChildren
	/// skips a whole subtree.
	/// </summary>
	[Flags]
	public enum NodeFilterResult
	{
		/// <summary>
		/// Skips this node while its children may still be visited.
		/// </summary>
		DontProcessNode = 1,
		/// <summary>
		/// Skips the node's children while the node itself may still be processed.
		/// </summary>
		DontProcessChildren = 2,
		ProcessAll = 4,
		/// <summary>
		/// Same as <see cref="DontProcessNode"/>.
		/// </summary>
		Skip = DontProcessNode,
		/// <summary>
		/// Same as <see cref="DontProcessChildren"/>.
		/// </summary>
		Filter = DontProcessChildren,
		/// <summary>
		/// Same as <see cref="ProcessAll"/>: the filter has nothing against the node.
		/// </summary>
		Ignorable = ProcessAll
	};

	/// <summary>
	/// Filters are kept in the NodeFilters list of a deserializer or mapper and consulted for each
	/// node.
	/// </summary>
	public interface INodeFilter
	{
		/// <summary>
		/// Returns the flags saying which parts of the node are to be skipped.
		/// </summary>
		NodeFilterResult FilterNode(XmlNode node);
	}
}
