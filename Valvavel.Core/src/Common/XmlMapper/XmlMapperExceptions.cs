using System;
using System.Runtime.Serialization;

namespace Valvavel.Core.Common.XmlMapper
{
	/// <summary>
	/// Thrown when an xml document can not be mapped to objects.
	/// </summary>
	[Serializable]
	public class XmlMapperException : Exception
	{
		public XmlMapperException()
		{
		}

		public XmlMapperException(string message)
			: base(message)
		{
		}

		public XmlMapperException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		protected XmlMapperException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}

	/// <summary>
	/// Thrown when no type or more than one type matches an xml node.
	/// </summary>
	[Serializable]
	public class TypeResolverException : XmlMapperException
	{
		public TypeResolverException()
		{
		}

		public TypeResolverException(string message)
			: base(message)
		{
		}

		public TypeResolverException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		protected TypeResolverException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}

	/// <summary>
	/// Thrown when a string of the xml document can not be converted to the type of a data member.
	/// </summary>
	[Serializable]
	public class TypeConversionException : XmlMapperException
	{
		public TypeConversionException()
		{
		}

		public TypeConversionException(string message)
			: base(message)
		{
		}

		public TypeConversionException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		protected TypeConversionException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}

	/// <summary>
	/// Thrown when an event named in the xml document can not be connected to a handler.
	/// </summary>
	[Serializable]
	public class EventHandlingException : XmlMapperException
	{
		public EventHandlingException()
		{
		}

		public EventHandlingException(string message)
			: base(message)
		{
		}

		public EventHandlingException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		protected EventHandlingException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}

	/// <summary>
	/// Thrown when the object has no property or field of the name the xml document gives.
	/// </summary>
	[Serializable]
	public class NoDataMemberException : XmlMapperException
	{
		public NoDataMemberException()
		{
		}

		public NoDataMemberException(string message)
			: base(message)
		{
		}

		public NoDataMemberException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		protected NoDataMemberException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}

	/// <summary>
	/// Thrown when a schema or the xml document fails validation.
	/// </summary>
	[Serializable]
	public class SchemaValidationException : XmlMapperException
	{
		public SchemaValidationException()
		{
		}

		public SchemaValidationException(string message)
			: base(message)
		{
		}

		public SchemaValidationException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		protected SchemaValidationException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
