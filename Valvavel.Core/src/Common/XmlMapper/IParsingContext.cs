using System;
using System.Collections.Generic;
using System.Xml;

namespace Valvavel.Core.Common.XmlMapper
{
	/// <summary>
	/// A context for a given node in the parse tree structure.
	/// </summary>
	public interface IParsingContext
	{
		/// <summary>
		/// Gets the deserializer to which this context belongs.
		/// </summary>
		IDeserializer Deserializer { get; }

		/// <summary>
		/// Get a reference to the Parent Parsing context.
		/// </summary>
		IParsingContext ParentContext { get; }

		/// <summary>
		/// Sets or gets a reference to a object that this information is
		/// centered around.
		/// </summary>
		object RelatedObject { get; set; }

		/// <summary>
		/// Gets a reference to a xml element, which contains serialized object.
		/// </summary>
		XmlElement RelatedXmlElement { get; }

		/// <summary>
		/// Sets or gets the unique id of this object that is being created
		/// </summary>
		String ObjectId { get; set; }

		/// <summary>
		/// Turn on/off member variable generation for this object.
		/// </summary>
		bool GenerateMember { get; set; }

		/// <summary>
		/// Gets all children parsing contexts.
		/// </summary>
		IList<IParsingContext> ChildContexts { get; }

		/// <summary>
		/// A extra distinctive value assigned to the ParsingContext.
		/// Can be used to store information that can not be obtained otherwise.
		/// </summary>
		object CustomContext { get; set; }

		/// <summary>
		/// Gets custom info about the current context. A user defined
		/// context may store its data there.
		/// </summary>
		Dictionary<object, object> CustomInfo { get; }

		/// <summary>
		/// Searches all context in the entire tree by object id. The search will
		/// start from the root of the tree.
		/// </summary>
		IParsingContext FindByObjectId(string objectId);

		/// <summary>
		/// Searches a child context by object id. If the child is not found directly
		/// below this context, the search is done recursively to children's children
		/// until a context with the given id is found.
		/// </summary>
		IParsingContext FindByObjectIdInChildren(string objectId);

		/// <summary>
		/// Was the node that has been created from this context processes
		/// successfully or did the node filter decided to ingore it.
		/// </summary>
		bool IgnoreNode { get; set; }
	}
}
