using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Security.Permissions;
using VALVAVEL.Core.Diagnostics.LoggingV4;

namespace Valvavel.Core.Persistence
{
  /// <summary>
  /// Represents a persistence exception.
  /// </summary>
  public class PersistenceException : Exception
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="PersistenceException"/> class.
    /// </summary>
    public PersistenceException()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PersistenceException"/> class with a specified error message.
    /// </summary>
    /// <param name="messageText">The message that describes the error.</param>
    public PersistenceException(string messageText)
      : base(messageText)
    {
      // Constructing with a message logs it as an error right away, even if the exception is later
      // caught. The parameterless and serialization constructors do not log.
      try
      {
        Log<PersistenceException>.Error(messageText);
      }
      catch (System.Exception exception)
      {
        // A logging failure goes to trace output, so building the exception never throws from the
        // logger.
        Trace.TraceError(exception.Message);
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PersistenceException"/> class with a specified error message
    /// and a reference to the inner exception that is the cause of this exception.
    /// </summary>
    /// <param name="messageText">The error message that explains the reason for the exception.</param>
    /// <param name="inner">The exception that is the cause of the current exception. If
    /// the <paramref name="inner"/> parameter is not a null reference, the current exception
    /// is raised in a catch block that handles the inner exception.</param>
    public PersistenceException(string messageText, Exception inner)
      : base(messageText, inner)
    {
      try
      {
        // The inner exception's ToString is appended without a separator. For example, "Load
        // failed" and an ArgumentException are logged as "Load failedSystem.ArgumentException:
        // ..." together with its stack trace.
        if (inner != null)
          Log<PersistenceException>.Error(messageText + inner);
        else 
          Log<PersistenceException>.Error(messageText);
      }
      catch (System.Exception exception)
      {
        Trace.TraceError(exception.Message);
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PersistenceException"/> class with serialized data.
    /// </summary>
    /// <param name="info">The object that holds the serialized data.</param>
    /// <param name="context">The contextual information about the source or destination.</param>
    protected PersistenceException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }
    
  }
}
