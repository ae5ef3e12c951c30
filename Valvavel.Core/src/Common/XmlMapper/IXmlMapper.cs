using System.Collections.Generic;
using System.Xml;

namespace Valvavel.Core.Common.XmlMapper
{
	/// <summary>
	/// Defines common methods for different xml mappers implementations.
	/// </summary>
	public interface IXmlMapper
	{
		/// <summary>
		/// Adds a new class resolver to current instance of xml mapper. The last inserted
		/// class resolver will be tried at first and the first inserted last. Default object
		/// creation is also part of the chain of class resolvers.
		/// </summary>
		/// <param name="context">Current parsing context.</param>
		void AddClassResolver(IParsingContext context, IClassResolver clsr);

		/// <summary>
		/// Adds a class resolver without any context.
		/// </summary>
		void AddClassResolver(IClassResolver clsr);

		/// <summary>
		/// Gets or sets some custom contect an application may need during xml parsing
		/// This may be null.
		/// </summary>
		object CustomContext { get; set; }

		/// <summary>
		/// Gets or sets whether all attributes must be mapped.
		/// </summary>
		bool MustMapAllAttrs { get; set; }

		/// <summary>
		/// Gets  xml node filters. User can specify some filters to skip xml nodes.
		/// </summary>
		IList<INodeFilter> NodeFilters { get; }

		/// <summary>
		/// Processes an xml document and returns an object.
		/// </summary>
		/// <param name="doc">Xml document to process.</param>
		/// <param name="nodeFilter">Filter to select which nodes will be processed.</param>
		/// <param name="existingObj">Existing instance of an object.</param>
		/// <returns>Result of processing as an instance of object.</returns>
		object ProcessXmlDoc(XmlDocument doc, INodeFilter nodeFilter, object existingObj);

		/// <summary>
		/// Processes an xml document and returns an object.
		/// </summary>
		/// <param name="doc">Xml document to process.</param>
		/// <returns>Result of processing as an instance of object.</returns>
		object ProcessXmlDoc(XmlDocument doc);

		/// <summary>
		/// Reads a node.
		/// </summary>
		/// <param name="node">An instance of object node.</param>
		/// <returns>Given node as an instance of object.</returns>
		object ReadNode(XmlNode node);
	}
}
