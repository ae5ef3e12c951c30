/*
 * Exception types for the deserializer: LuxDeserializerException extends the XmlMapper exception,
 * and four subclasses separate style, resource, component handler and tag handler failures, so
 * callers can catch one kind or the whole family.
 */
using System;
using System.Runtime.Serialization;
using Valvavel.Core.Common.XmlMapper;

namespace Valvavel.Core.Presentation.Lux {
	/// <summary>
	/// Serializable and the protected SerializationInfo constructor together let instances be
	/// serialized and restored; each subclass repeats both because neither is inherited.
	/// </summary>
	[Serializable]
	public class LuxDeserializerException : Valvavel.Core.Common.XmlMapper.XmlMapperException {

		/// <summary>
		/// Leaves the message and inner exception at the base defaults.
		/// </summary>
		public LuxDeserializerException() {
		}

		public LuxDeserializerException(string message) : base(message) {
		}

		/// <summary>
		/// Use this overload to keep the underlying cause attached as the inner exception.
		/// </summary>
		public LuxDeserializerException(string message, Exception inner) : base(message, inner) {
		}

		/// <summary>
		/// Called during deserialization; it passes the stored state to the base so the message and
		/// inner exception come back.
		/// </summary>
		protected LuxDeserializerException(
		  SerializationInfo info,
		  StreamingContext context) : base(info, context) { }

	}

	[Serializable]
	public class StyleException : LuxDeserializerException {

		public StyleException() {
		}

		public StyleException(string message) : base(message) {
		}

		public StyleException(string message, Exception inner) : base(message, inner) {
		}

		protected StyleException(
		  SerializationInfo info,
		  StreamingContext context) : base(info, context) { }

	}

	[Serializable]
	public class ResourceException : LuxDeserializerException {

		public ResourceException() {
		}

		public ResourceException(string message) : base(message) {
		}

		public ResourceException(string message, Exception inner) : base(message, inner) {
		}

		protected ResourceException(
		  SerializationInfo info,
		  StreamingContext context) : base(info, context) { }

	}

	[Serializable]
	public class ComponentHandlerException : LuxDeserializerException {

		public ComponentHandlerException() {
		}

		public ComponentHandlerException(string message) : base(message) {
		}

		public ComponentHandlerException(string message, Exception inner) : base(message, inner) {
		}

		protected ComponentHandlerException(
		  SerializationInfo info,
		  StreamingContext context) : base(info, context) { }

	}

	[Serializable]
	public class TagHandlerException : LuxDeserializerException {

		public TagHandlerException() {
		}

		public TagHandlerException(string message) : base(message) {
		}

		public TagHandlerException(string message, Exception inner) : base(message, inner) {
		}

		protected TagHandlerException(
		  SerializationInfo info,
		  StreamingContext context) : base(info, context) { }

	}

}
