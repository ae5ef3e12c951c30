using System;
using System.Runtime.Serialization;

namespace Valvavel.Core.Common.VirtualFileSystem
{
	/// <summary>
	/// 	Represents an exception for virtual filespaces
	/// </summary>
	[Serializable]
	public class VirtualFileSystemException : Exception
	{
		/// <summary>
		/// 	Iinitializes a new instance of the <code>VirtualFileSystemException</code> class
		/// </summary>
		public VirtualFileSystemException() {}

		/// <summary>
		/// 	Iinitializes a new instance of the <code>VirtualFileSystemException</code> class
		/// </summary>
		/// <param name="message">Message of exception</param>
		public VirtualFileSystemException(string message) : base(message) {}

		/// <summary>
		/// 	Iinitializes a new instance of the <code>VirtualFileSystemException</code> class
		/// </summary>
		/// <param name="message">Message of exception</param>
		/// <param name="innerException">Inner exception</param>
		public VirtualFileSystemException(string message, Exception innerException) : base(message, innerException) {}

		/// <summary>
		/// 	Iinitializes a new instance of the <code>VirtualFileSystemException</code> class
		/// </summary>
		/// <param name="format">Format of the message of exception</param>
		/// <param name="args">Values put into the format</param>
		public VirtualFileSystemException(string format, params object[] args) : base(string.Format(System.Globalization.CultureInfo.CurrentCulture, format, args)) {}

		/// <summary>
		/// 	Protected constructor needed for serialization purpose
		/// </summary>
		/// <param name="info">SerialisationInfo</param>
		/// <param name="context">StreamingContext</param>
		protected VirtualFileSystemException(SerializationInfo info, StreamingContext context) : base(info, context) {}
	}
}
