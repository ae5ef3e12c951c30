using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Valvavel.Core.Persistence
{
  /// <summary>
  /// Exception thrown when data item does not exist.
  /// </summary>
  [Serializable]
  public class EntityNotFoundException : EntityStorageException
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="EntityNotFoundException"/> class.
    /// </summary>
    public EntityNotFoundException()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="EntityNotFoundException"/> class with a specified error message.
    /// </summary>
    /// <param name="messageText">The message that describes the error.</param>
    public EntityNotFoundException(string messageText)
      : base(messageText)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="EntityNotFoundException"/> class with a specified error message
    /// and a reference to the inner exception that is the cause of this exception.
    /// </summary>
    /// <param name="messageText">The error message that explains the reason for the exception.</param>
    /// <param name="innerException">The exception that is the cause of the current exception. 
    /// If the <paramref name="innerException"/> parameter is not a null reference, the current exception 
    /// is raised in a catch block that handles the inner exception.</param>
    public EntityNotFoundException(string messageText, Exception innerException)
      : base(messageText, innerException)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="EntityNotFoundException"/> class with serialized data.
    /// </summary>
    /// <param name="info">The object that holds the serialized data.</param>
    /// <param name="context">The contextual information about the source or destination.</param>
    protected EntityNotFoundException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }
  }
}
