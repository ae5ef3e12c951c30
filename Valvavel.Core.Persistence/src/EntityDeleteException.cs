using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Valvavel.Core.Persistence
{
  /// <summary>
  /// Exception thrown when data item cannot be deleted from the database.
  /// </summary>
  [Serializable]
  public class EntityDeleteException : EntityStorageException
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="EntityDeleteException"/> class.
    /// </summary>
    public EntityDeleteException()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="EntityDeleteException"/> class with a specified error message.
    /// </summary>
    /// <param name="messageText">The message that describes the error.</param>
    public EntityDeleteException(string messageText)
      : base(messageText)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="EntityDeleteException"/> class with a specified error message
    /// and a reference to the inner exception that is the cause of this exception.
    /// </summary>
    /// <param name="messageText">The error message that explains the reason for the exception.</param>
    /// <param name="inner">The exception that is the cause of the current exception. 
    /// If the <paramref name="inner"/> parameter is not a null reference, the current exception is raised 
    /// in a catch block that handles the inner exception.</param>
    public EntityDeleteException(string messageText, Exception inner)
      : base(messageText, inner)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="EntityDeleteException"/> class with serialized data.
    /// </summary>
    /// <param name="info">The object that holds the serialized data.</param>
    /// <param name="context">The contextual information about the source or destination.</param>
    protected EntityDeleteException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }
  }
}
