/*
 * Declares turning a value, or one data member of an owner object, into an XmlElement within a
 * serialization context.
 */
using System.Xml;
using Valvavel.Core.Common.XmlMapper;


namespace Valvavel.Core.Common.Serializer
{
	public interface ITypeSerializer
	{
		XmlElement Serialize(object value, IXmlSerializer serializer, ISerializationContext context, bool noConstructor);
		XmlElement Serialize(object dataMemberOwner, IDataMember member, IXmlSerializer serializer, ISerializationContext context, bool noConstructor);
	}
}
