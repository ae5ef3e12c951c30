using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;

namespace Valvavel.Core.Common.XmlMapper
{
	/// <summary>
	/// A delegate for resolving a type in the parse tree.
	/// </summary>
	public delegate Type DeserializerTypeResolverCallback(
		IParsingContext context,
		string typeName,
		string typeNameSpace);

	/// <summary>
	/// Defines methods and properties that must be supported by a deserializer.
	/// </summary>
	public interface IDeserializer
	{
		#region Events

		/// <summary>
		/// Raised for each object being created, before its members are set from the XML.
		/// </summary>
		event EventHandler<ObjectCreatingEventArgs> ObjectCreating;

		/// <summary>
		/// Raised once an object has been created and its members have been set from the XML.
		/// </summary>
		event EventHandler<ObjectCreatedEventArgs> ObjectCreated;

		/// <summary>
		/// Raised when an attribute is found whose namespace differs from the default one of its
		/// element.
		/// </summary>
		event EventHandler<AttributeWithNonDefaultNamespaceEventArgs> AttributeWithNonDefaultNamespaceFound;

		#endregion

		#region Properties

		/// <summary>
		/// Gets the type converter provider.
		/// </summary>
		ITypeConverterService TypeConverterProvider { get; }

		/// <summary>
		/// Gets  xml node filters. User can specify some filters to skip xml nodes.
		/// </summary>
		IList<INodeFilter> NodeFilters { get; }

		/// <summary>
		/// Specifies should the deserialization create native events or not.
		/// </summary>
		bool AttachEvents { get; set; }

		/// <summary>
		/// Turns on/off support for constructors. Setting this property
		/// to false means constructors won't be called, so even if the XML file
		/// contains constructor data it won't be used. Instead, the default
		/// constructor is always used.
		/// </summary>
		bool ProcessConstructors { get; set; }

		/// <summary>
		/// Enables or disables case sensitivity when parsing the XML node names.
		/// </summary>
		bool IgnoreCase { get; set; }

		/// <summary>
		/// Gets the xml document that currently being deserialized.
		/// </summary>
		XmlDocument CurrentDocument { get; }
		#endregion

		#region Methods

		/// <summary>
		/// Creates an object as specified by the stream argument.
		/// </summary>
		/// <param name="documentStream">The XML documentStream of an object.</param>
		object CreateObject(
			Stream documentStream,
			object target,
			out IParsingContext parsingContext);

		/// <summary>
		/// Creates an object as specified by the XML document argument.
		/// </summary>
		/// <param name="document">The XML document of an object.</param>
		object CreateObject(
			XmlDocument document,
			object target,
			out IParsingContext parsingContext);

		/// <summary>
		/// Creates an object as specified by the objectNode argument.
		/// </summary>
		/// <param name="objectNode">The XML node of an object.</param>
		/// <param name="parentContext">The parent parsing context or null for a root xml element.</param>
		/// <param name="target">The target object for properties assignments. Can be null.</param>
		object CreateObject(
			XmlElement objectNode,
			IParsingContext parentContext,
			object target,
			out IParsingContext parsingContext);

		/// <summary>
		/// Resolves a type from a UITypeName and returns it back to the parser.
		/// </summary>
		/// <param name="typeName">The raw name of the type.</param>
		/// <param name="xmlNamespace">The namespace in which this type is declared.</param>
		/// <returns>Returns a System.Type equivilent of the string uiTypeName.</returns>
		Type GetType(IParsingContext context, string typeName, string xmlNamespace);

		/// <summary>
		/// Resolves a type from a UITypeName and returns it back to the parser.
		/// </summary>
		/// <param name="instanceNode">Represents an instance node in the XML parse tree.</param>
		/// <returns>Returns a System.Type equivilent of the string uiTypeName.</returns>
		Type GetType(IParsingContext context, XmlNode instanceNode);

		/// <summary>
		/// Adds a namespace to the list of known xml namespaces that this
		/// deserializer can use.
		/// </summary>
		/// <param name="xmlNamespace">The name of the namespace as appears in xmlns="".</param>
		/// <param name="namespaceClr">The managed type corresposing to this
		/// namespace. Here the namespace is the namespace parsed from the full
		/// type nam. For example, for System.Windows.Forms.Button, the function
		/// will first parse the namespace System.Windows.Forms and try to look up
		/// this namespace.
		/// </param>
		/// <param name="assemblyName">Assembly name that contains the namespace.</param>
		void AddNamespace(String xmlNamespace, String namespaceClr, String assemblyName);

		/// <summary>
		/// Adds a namespace to the list of known xml namespaces that this
		/// deserializer can use.
		/// </summary>
		/// <param name="xmlNamespace">The name of the namespace as appears in xmlns="".</param>
		/// <param name="namespaceClr">The managed type corposing to this
		/// namespace. Here the namespace is the namespace parsed from the full
		/// type nam. For example, for System.Windows.Forms.Button, the function
		/// will first parse the namespace System.Windows.Forms and try to look up
		/// this namespace.
		/// </param>
		/// <param name="assembly">Assembly that contains the namespace.</param>
		void AddNamespace(String xmlNamespace, String namespaceClr, Assembly assembly);

		/// <summary>
		/// Registers a schema used to validate elements of the given xml namespace. The stream is
		/// read as schema data, so it must be positioned at the start of the schema.
		/// </summary>
		void AddValidationSchema(String xmlNamespace, Stream schemaStream);

		/// <summary>
		/// Clears every schema added through AddValidationSchema.
		/// </summary>
		void RemoveAllValidationSchemas();

		/// <summary>
		/// Looks up a service by its type; callers should expect null when no such service is
		/// available.
		/// </summary>
		object GetService(Type serviceType);

		#endregion
	}
}
