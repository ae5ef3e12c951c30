using System;
using System.Runtime.Serialization;

namespace Valvavel.Core.Common.VirtualFileSystem
{
    /// <summary>
    /// Represents an exception which occurres releated to the VirtualFileSystem.
    /// </summary>
    [Serializable()]
    public class VirtualFileSystemException : Exception
    {
        #region Constructors

        /// <summary>
        /// Creates a new instance of the <see cref="VirtualFileSystemException"/> class.
        /// </summary>
        public VirtualFileSystemException()
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="VirtualFileSystemException"/> class.
        /// </summary>
        public VirtualFileSystemException(string message) : base(message)
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="VirtualFileSystemException"/> class.
        /// </summary>
        public VirtualFileSystemException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="VirtualFileSystemException"/> class.
        /// </summary>
        protected VirtualFileSystemException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        #endregion Constructors
    }
}
