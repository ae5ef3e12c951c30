using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using Valvavel.Core.Common.XmlMapper;


namespace Valvavel.Core.Common.Serializer
{
	/// <summary>
	/// How a value maps to XML: as a collection, as a single property, or as nested properties.
	/// </summary>
	public enum SerializationType
	{
		Unknown,
		None,
		Collection,
		Property,
		SubProperties,
		/// <summary>
		/// A writable member written as a single property (same as <see cref="Property"/>).
		/// </summary>
		Default = Property,
		/// <summary>
		/// A read-only member of a complex type written as a node with its own properties (same as <see cref="SubProperties"/>).
		/// </summary>
		ReadOnlyComplex = SubProperties,
	}
	
	/// <summary>
	/// Turns an object graph into an XML document, with pluggable serializers per type and class
	/// resolvers for XML names.
	/// </summary>
	public interface IXmlSerializer
	{
		XmlDocument CurrentDocument { get; }
		/// <summary>
		/// Objects already written during the current run.
		/// </summary>
		ICollection SerializedObjects { get; }
		IEnumerable<IClassResolver> ClassResolvers { get; }
		/// <summary>
		/// Starts a new document for the given root object.
		/// </summary>
		XmlDocument SerializeObject(object value);
		/// <summary>
		/// Returns the new child context through context so nested values can chain to it.
		/// </summary>
		XmlElement Serialize(object value, ISerializationContext parentContext, out ISerializationContext context, bool noConstructor);
		XmlElement Serialize(object dataMemberOwner, IDataMember member, ISerializationContext parentContext, out ISerializationContext context, bool noConstructor);
		/// <summary>
		/// With includeDerived the serializer also applies to subclasses of typeToSerialize.
		/// </summary>
		void RegisterSerializer<T>(Type typeToSerialize, bool includeDerived) where T : ITypeSerializer;
		ITypeSerializer GetSerializer(Type type);
		/// <summary>
		/// Asks the class resolvers for the XML namespace and name of a CLR type.
		/// </summary>
		void GetTypeMapping(Type type, ISerializationContext context, out string xmlNamespace, out string xmlName);
		TypeConverter GetTypeConverter(Type type, ISerializationContext context);
		/// <summary>
		/// Lets a member carry its own converter instead of the one for its type.
		/// </summary>
		TypeConverter GetTypeConverter(IDataMember dataMember, ISerializationContext context);
		void AddClassResolver(IClassResolver clsr);
		/// <summary>
		/// Raised before and after each object is written.
		/// </summary>
		event EventHandler<ObjectSerializingEventArgs> ObjectSerializing;
		event EventHandler<ObjectSerializedEventArgs> ObjectSerialized;
	}
}
