using System;
using System.Diagnostics.CodeAnalysis;
using Valvavel.Core.Common.Diagnostics;
using VALVAVEL.Core.Diagnostics.LoggingV4;
using Valvavel.Core.Persistence.Runtime;
using VALVAVEL.Core.Persistence.v3._0.Resources;

namespace Valvavel.Core.Persistence
{
  /// <summary>
  /// Enables control over database connection operations.
  /// Connections can be opened explicitly (via constructor) or implicitly via commands that automatically open the connection.
  /// Connections are closed when disposing the database connection scope.
  /// </summary>
  public class DatabaseConnectionScope : IDisposable
  {
    private static readonly Logger _log = LogManager.GetCurrentClassLogger();
    private readonly DatabaseProvider _databaseProvider;
    private bool _disposed;
    private readonly RuntimeId<DatabaseConnectionScope> _instanceId = new RuntimeId<DatabaseConnectionScope>();

    /// <summary>
    /// Creates a new DatabaseConnectionScope and opens the connection.
    /// </summary>
    /// <param name="databaseProvider">The database provider object to use for creating a connection.</param>
    /// <exception cref="ArgumentNullException"><paramref name="databaseProvider"/> is <see langword="null"/>.</exception>
    /// <exception cref="InvalidOperationException">The database provider is invalid.</exception>
    public DatabaseConnectionScope(IDatabaseProvider databaseProvider)
    {
      if (databaseProvider == null)
        throw new ArgumentNullException("databaseProvider");

      // Only the concrete DatabaseProvider type is accepted. Any other IDatabaseProvider
      // implementation fails here with InvalidOperationException, because the scope needs
      // OpenConnection, CloseConnection and ProviderFactoryName from the concrete type.
      _databaseProvider = databaseProvider as DatabaseProvider;
      if (_databaseProvider == null)
        throw new InvalidOperationException(ExceptionResources.InvalidDatabaseProvider);

      _log.Debug("Creating InstanceId = '{0}' ProviderName = '{1}' ProviderType = '{2}'", _instanceId.Value, databaseProvider.Name, databaseProvider.GetType().Name);

      try
      {
        // The connection is opened as soon as the scope is created. The caller only gets a scope
        // back when the open succeeds.
        _databaseProvider.OpenConnection();
      }
      catch (Exception exception)
      {
        // The log and message name both the provider and its factory, in the form
        // "Name/ProviderFactoryName".
        string providerName = databaseProvider.Name + "/" + _databaseProvider.ProviderFactoryName;
        _log.Error(exception, "Error opening connection via '{0}': {1}", providerName, exception.Message);
        // The inner exception is logged on its own because the outer message carries only the
        // outer Message text.
        if (exception.InnerException != null)
          _log.Error(exception.InnerException, "Inner exception: {0}", exception.InnerException.Message);

        // The PersistenceException constructor logs its message as well, so this failure appears
        // in the log again.
        throw new PersistenceException(string.Format("Error opening connection via '{0}': {1}", providerName, exception.Message), exception);
      }
    }

    /// <summary>
    /// The currently bound DatabaseProvider.
    /// </summary>
    internal DatabaseProvider DatabaseProvider
    {
      get { return _databaseProvider; }
    }

    /// <summary>
    /// Disposes or finalizes the connection.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      // Suppressing finalization after an explicit Dispose keeps the finalizer from reporting a
      // forgotten dispose.
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Disposes or finalizes the connection.
    /// Releases unmanaged resources (closes the connection) and optionally also release managed resources.
    /// </summary>
    /// <param name="disposing"><see langword="true"/> to release managed resources; 
    /// <see langword="false"/> to only release unmanaged resources.</param>
    protected virtual void Dispose(bool disposing)
    {
      // Repeated Dispose calls do nothing, so the connection is closed at most once.
      if (!_disposed)
      {
        if (disposing)
        {
          _log.Debug("Disposing InstanceId = '{0}' ProviderName = '{1}'", _instanceId.Value, _databaseProvider.Name);
          _databaseProvider.CloseConnection();
        }
        else
        {
          // On the finalizer path the provider is not touched. A forgotten dispose is only
          // reported.
          DisposeDiagnostic.ReportForgottenDispose(this, _instanceId, DisposeDiagnostic.ReportType.Default);
        }
      }

      _disposed = true;
    }

    /// <summary>
    /// Closes an open database connection.
    /// </summary>
    ~DatabaseConnectionScope()
    {
      Dispose(false);
    }

  }
}
