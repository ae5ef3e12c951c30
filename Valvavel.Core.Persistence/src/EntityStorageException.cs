using System;
using System.Data;
using System.Runtime.Serialization;

namespace Valvavel.Core.Persistence
{
  /// <summary>
  /// Exception thrown when reading from or writing to the database fails.
  /// </summary>
  [Serializable]
  public class EntityStorageException : PersistenceException
  {
    [NonSerialized]
    private readonly IDbCommand _command;

    public EntityStorageException()
    {
    }

    public EntityStorageException(string messageText)
      : base(messageText)
    {
    }

    public EntityStorageException(string messageText, Exception inner)
      : base(messageText, inner)
    {
    }

    public EntityStorageException(string messageText, IDbCommand command)
      : this(messageText, null, command)
    {
    }

    /// <summary>
    /// Keeps the failed command, so its SQL text is known to the handler.
    /// </summary>
    public EntityStorageException(string messageText, Exception inner, IDbCommand command)
      : base(messageText + (command != null ? Environment.NewLine + command.CommandText : string.Empty), inner)
    {
      _command = command;
    }

    protected EntityStorageException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }

    /// <summary>
    /// The command that failed, if one was given.
    /// </summary>
    public IDbCommand Command
    {
      get { return _command; }
    }
  }

  /// <summary>
  /// Exception thrown when an entity can not be saved.
  /// </summary>
  [Serializable]
  public class EntitySaveException : EntityStorageException
  {
    public EntitySaveException() { }
    public EntitySaveException(string messageText) : base(messageText) { }
    public EntitySaveException(string messageText, Exception inner) : base(messageText, inner) { }
    public EntitySaveException(string messageText, IDbCommand command) : base(messageText, command) { }
    protected EntitySaveException(SerializationInfo info, StreamingContext context) : base(info, context) { }
  }

  /// <summary>
  /// Exception thrown when a query that must find one entity finds more.
  /// </summary>
  [Serializable]
  public class MultipleEntitiesFoundException : EntityStorageException
  {
    public MultipleEntitiesFoundException() { }
    public MultipleEntitiesFoundException(string messageText) : base(messageText) { }
    protected MultipleEntitiesFoundException(SerializationInfo info, StreamingContext context) : base(info, context) { }
  }

  /// <summary>
  /// Exception thrown when the mapping of an entity is incomplete or wrong.
  /// </summary>
  [Serializable]
  public class InvalidEntityConfigurationException : PersistenceException
  {
    public InvalidEntityConfigurationException() { }
    public InvalidEntityConfigurationException(string messageText) : base(messageText) { }
    public InvalidEntityConfigurationException(string messageText, Exception inner) : base(messageText, inner) { }
    protected InvalidEntityConfigurationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
  }

  /// <summary>
  /// Exception thrown when a configured type converter can not be created.
  /// </summary>
  [Serializable]
  public class TypeConverterException : PersistenceException
  {
    public TypeConverterException() { }
    public TypeConverterException(string messageText) : base(messageText) { }
    public TypeConverterException(string messageText, Exception inner) : base(messageText, inner) { }
    protected TypeConverterException(SerializationInfo info, StreamingContext context) : base(info, context) { }
  }

  /// <summary>
  /// Exception thrown when a configured select statement is missing or invalid.
  /// </summary>
  [Serializable]
  public class InvalidSelectStatementException : PersistenceException
  {
    public InvalidSelectStatementException() { }
    public InvalidSelectStatementException(string messageText) : base(messageText) { }
    public InvalidSelectStatementException(string messageText, Exception inner) : base(messageText, inner) { }
    protected InvalidSelectStatementException(SerializationInfo info, StreamingContext context) : base(info, context) { }
  }

  /// <summary>
  /// Exception thrown when a lock can not be acquired; LockErrorInfo tells why.
  /// </summary>
  [Serializable]
  public class LockException : PersistenceException
  {
    [NonSerialized]
    private readonly ILockErrorInfo _lockErrorInfo;

    public LockException(ILockErrorInfo lockErrorInfo)
      : base(lockErrorInfo != null ? "Lock failed: " + lockErrorInfo.ErrorReason : "Lock failed")
    {
      _lockErrorInfo = lockErrorInfo;
    }

    protected LockException(SerializationInfo info, StreamingContext context) : base(info, context) { }

    public ILockErrorInfo LockErrorInfo
    {
      get { return _lockErrorInfo; }
    }
  }

  /// <summary>
  /// Exception thrown when the folder of the xml configuration files does not exist.
  /// </summary>
  [Serializable]
  public class InvalidXmlConfigurationPathException : PersistenceException
  {
    public InvalidXmlConfigurationPathException() { }
    public InvalidXmlConfigurationPathException(string messageText) : base(messageText) { }
    protected InvalidXmlConfigurationPathException(SerializationInfo info, StreamingContext context) : base(info, context) { }
  }
}

namespace Valvavel.Core.Persistence.Exceptions
{
  /// <summary>
  /// Exception thrown when a query is incomplete and can not be rendered.
  /// </summary>
  [Serializable]
  public class InvalidQueryException : PersistenceException
  {
    public InvalidQueryException() { }
    public InvalidQueryException(string messageText) : base(messageText) { }
    public InvalidQueryException(string messageText, Exception inner) : base(messageText, inner) { }
    protected InvalidQueryException(SerializationInfo info, StreamingContext context) : base(info, context) { }
  }
}

namespace Valvavel.Core.Persistence.Configuration
{
  /// <summary>
  /// Exception thrown when an entity context is missing or not the expected one.
  /// </summary>
  [Serializable]
  public class InvalidEntityContextException : PersistenceException
  {
    public InvalidEntityContextException() { }
    public InvalidEntityContextException(string messageText) : base(messageText) { }
    public InvalidEntityContextException(string messageText, Exception inner) : base(messageText, inner) { }
    protected InvalidEntityContextException(SerializationInfo info, StreamingContext context) : base(info, context) { }
  }

  /// <summary>
  /// Exception thrown when a context name or the default context is defined twice.
  /// </summary>
  [Serializable]
  public class AmbiguousEntityContextException : PersistenceException
  {
    public AmbiguousEntityContextException() { }
    public AmbiguousEntityContextException(string messageText) : base(messageText) { }
    protected AmbiguousEntityContextException(SerializationInfo info, StreamingContext context) : base(info, context) { }
  }

}
