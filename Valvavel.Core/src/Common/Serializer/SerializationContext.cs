using System;
using System.Collections.Generic;

using Valvavel.Core.Common.XmlMapper;

namespace Valvavel.Core.Common.Serializer
{
    /// <summary>
    /// One node in the chain of contexts for the value being serialized; ParentContext links lead
    /// back to the root, which drives the resolver search and the error path.
    /// </summary>
    public class SerializationContext : ISerializationContext
    {
        #region Private fields
        private ISerializationContext _parent;
        private IXmlSerializer _serializer;
        private ITypeSerializer _typeSerializer;
        private Type _serializedType;
        private Object _value;
        private IDataMember _dataMember;
        private System.Xml.XmlElement _relatedXmlElement;
        /// <summary>
        /// Resolvers added here apply to this value and, through GetTypeMapping's parent walk, to
        /// every value serialized beneath it.
        /// </summary>
        private List<IClassResolver> _classResolvers = new List<IClassResolver>();
        #endregion

        #region Properties and ISerializationContext methods implementation
        /// <summary>
        /// Gets the parent context.
        /// </summary>
        /// <returns>Returns the parent context of this context. Null if this is the root context.</returns>
        public ISerializationContext ParentContext { get { return _parent; } }

        /// <summary>
        /// Gets the currently being used XmlSerializer.
        /// </summary>
        public IXmlSerializer XmlSerializer { get { return _serializer; } }

        /// <summary>
        /// Gets the type serializer used to serialize the current value.
        /// </summary>
        public ITypeSerializer TypeSerializer { get { return _typeSerializer; } }

        /// <summary>
        /// Gets the type of object being serialized.
        /// </summary>
        public Type SerializedType { get { return _serializedType; } }

        /// <summary>
        /// Gets the value of the object being serialized
        /// </summary>
        public Object Value { get { return _value; } }

        /// <summary>
        /// Gets the data member being serialized. Null if this is the root object.
        /// </summary>
        public IDataMember DataMember { get { return _dataMember; } set { _dataMember = value; } }

        /// <summary>
        /// Gets an element this serializer adds to the document once the object has been
        /// serialized successfully. This is primarily used within collection serializers to
        /// reference member attributes that will be used when collection members are
        /// serialized.
        /// </summary>
        public System.Xml.XmlElement RelatedElement { get { return _relatedXmlElement; } set { _relatedXmlElement = value; } }

        /// <summary>
        /// Gets a collection of XmlClassResolvers used in this context.
        /// </summary>
        public ICollection<IClassResolver> ClassResolvers { get { return _classResolvers; } }
        #endregion

        #region Constructors
        /// <summary>
        /// Value and type are required; parent is null only for the root. DataMember and
        /// RelatedElement are set afterwards through their setters.
        /// </summary>
        public SerializationContext(IXmlSerializer serializer, ITypeSerializer typeSerializer, ISerializationContext parent, Type serializedType, Object value)
        {
            if(serializer == null)
                throw new ArgumentNullException("serializer");
            if(typeSerializer == null)
                throw new ArgumentNullException("typeSerializer");
            if(serializedType == null)
                throw new ArgumentNullException("serializedType");
            if(value == null)
                throw new ArgumentNullException("value");

            _serializer     = serializer;
            _typeSerializer = typeSerializer;
            _parent         = parent;
            _serializedType = serializedType;
            _value          = value;
        }
        #endregion
    }
}
