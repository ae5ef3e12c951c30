using System;
using System.Runtime.Serialization;

namespace Valvavel.Core.Common.Serializer
{
    /// <summary>
    /// Thrown when an object can not be written to or read from xml.
    /// </summary>
    [Serializable]
    public class XmlSerializerException : Exception
    {
        public XmlSerializerException()
        {
        }

        public XmlSerializerException(string message)
            : base(message)
        {
        }

        public XmlSerializerException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected XmlSerializerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
