/*
 * Describes one step of XML serialization: the value and its type, the data member and element
 * involved, the serializers and class resolvers in use, and its parent context.
 */
using System;
using System.Collections.Generic;
using Valvavel.Core.Common.XmlMapper;
using System.Xml;

namespace Valvavel.Core.Common.Serializer
{	
    public interface ISerializationContext
    {
        ISerializationContext ParentContext { get; }
        IXmlSerializer XmlSerializer { get; }
        ITypeSerializer TypeSerializer { get; }
        Type SerializedType { get; }
        Object Value { get; }
        IDataMember DataMember { get; }
        XmlElement RelatedElement { get; }
        ICollection<IClassResolver> ClassResolvers { get; }
	}
}
