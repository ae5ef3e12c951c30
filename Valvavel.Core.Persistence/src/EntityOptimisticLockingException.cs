using System;
using System.Data;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Valvavel.Core.Persistence
{
  /// <summary>
  /// Exception thrown when data item has been changed in the database by some other party.
  /// </summary>
  [Serializable]
  public class EntityOptimisticLockingException : EntityStorageException
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="EntityOptimisticLockingException"/> class.
    /// </summary>
    public EntityOptimisticLockingException()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="EntityOptimisticLockingException"/> class 
    /// with a specified error message and the <see cref="T:IDbCommand"/> object that caused this exception.
    /// </summary>
    /// <param name="messageText">The message that describes the error.</param>
    /// <param name="dbCommand">The <see cref="T:IDbCommand"/> object that caused this exception.</param>
    public EntityOptimisticLockingException(string messageText, IDbCommand dbCommand)
      : this(messageText, null, dbCommand)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="EntityOptimisticLockingException"/> class 
    /// with a specified error message, a reference to the inner exception that is the cause of this exception,
    /// and the <see cref="T:IDbCommand"/> object that caused this exception.
    /// </summary>
    /// <param name="messageText">The error message that explains the reason for the exception.</param>
    /// <param name="inner">The exception that is the cause of the current exception. 
    /// If the <paramref name="inner"/> parameter is not a null reference, the current exception is raised 
    /// in a catch block that handles the inner exception.</param>
    /// <param name="dbCommand">The <see cref="T:IDbCommand"/> object that caused this exception.</param>
    public EntityOptimisticLockingException(string messageText, Exception inner, IDbCommand dbCommand)
      : base(messageText, inner, dbCommand)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="EntityOptimisticLockingException"/> class 
    /// with a specified error message.
    /// </summary>
    /// <param name="messageText">The message that describes the error.</param>
    public EntityOptimisticLockingException(string messageText)
      : base(messageText)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="EntityOptimisticLockingException"/> class 
    /// with a specified error message and a reference to the inner exception that is the cause of this exception.
    /// </summary>
    /// <param name="messageText">The error message that explains the reason for the exception.</param>
    /// <param name="inner">The exception that is the cause of the current exception. 
    /// If the <paramref name="inner"/> parameter is not a null reference, the current exception is raised 
    /// in a catch block that handles the inner exception.</param>
    public EntityOptimisticLockingException(string messageText, Exception inner)
      : base(messageText, inner)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="EntityOptimisticLockingException"/> class with serialized data.
    /// </summary>
    /// <param name="info">The object that holds the serialized data.</param>
    /// <param name="context">The contextual information about the source or destination.</param>
    protected EntityOptimisticLockingException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }
  }
}
