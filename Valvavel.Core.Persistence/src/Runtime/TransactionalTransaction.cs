namespace Valvavel.Core.Persistence.Runtime
{
    using System;
    using System.Data;
    using System.Data.Common;
    using System.Data.SqlClient;

    /// <summary>
    /// Transactional implementation of <see cref="IDbTransaction"/> interface.
    /// </summary>
    internal sealed class TransactionalTransaction
: DbTransaction
{
    /// <summary>
    /// Wraps the provider transaction. Commit and Rollback detach the connection from its resource
    /// manager before acting.
    /// </summary>
    private bool _disposed;
    private DbTransaction _transaction;
    private readonly TransactionalConnection _connection;

    /// <summary>
    /// Initializes a new instance of the <see cref="TransactionalTransaction"/> class.
    /// </summary>
    /// <param name="connection">Connection instance that is creating the transaction instance.</param>
    /// <param name="isolationLevel">Isolation level of the transaction instance.</param>
    public TransactionalTransaction(TransactionalConnection connection, IsolationLevel isolationLevel)
    {
        if (connection == null)
        {
            throw new ArgumentNullException("connection");
        }
        this._connection = connection;
        try
        {
            // Throws ObjectDisposedException when the wrapper connection is already disposed. On
            // any failure the connection reference is dropped before rethrowing.
            this._transaction = connection.DbConnection.BeginTransaction(isolationLevel);
        }
        catch
        {
            this._connection = null;
            throw;
        }
    }

    /// <summary>
    /// Releases the unmanaged resources used by the <see cref="DbTransaction"/> and optionally releases the managed resources.
    /// </summary>
    /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
    protected override void Dispose(bool disposing)
    {
        try
        {
            if (disposing)
            {
                // Only the disposing path releases the provider transaction. A second call does
                // nothing.
                if (!this._disposed && (this._transaction != null))
                {
                    try
                    {
                        this._transaction.Dispose();
                    }
                    finally
                    {
                        this._transaction = null;
                    }
                }
                // Set even when there was no provider transaction, so every accessor throws
                // afterwards.
                this._disposed = true;
            }
        }
        finally
        {
            base.Dispose(disposing);
        }
    }

    ~TransactionalTransaction()
    {
        // The finalizer passes false, so the provider transaction is never touched from the
        // finalizer thread.
        this.Dispose(false);
    }

    private void CheckIfObjectIsDisposed()
    {
        if (this._disposed)
        {
            throw new ObjectDisposedException(this.GetType().ToString());
        }
    }

    #region DbTransaction members

    /// <summary>
    /// Gets the underlying <see cref="T:System.Data.Common.DbTransaction"/> of the wrapped provider.
    /// </summary>
    /// <returns>
    /// the underlying <see cref="T:System.Data.Common.DbTransaction"/>.
    /// </returns>
    internal DbTransaction InternalTransaction
    {
        get
        {
            this.CheckIfObjectIsDisposed();
            return this._transaction;
        }
    }

    /// <summary>
    /// Gets the <see cref="T:System.Data.Common.DbConnection"/> object associated with the transaction, or <see langword="null"/> if the transaction is no longer valid.
    /// </summary>
    /// <returns>
    /// the <see cref="T:System.Data.Common.DbConnection"/> object associated with the transaction.
    /// </returns>
    protected override DbConnection DbConnection
    {
        get
        {
            this.CheckIfObjectIsDisposed();
            // Returns the inner provider connection, not the wrapper. Use TransactionalConnection
            // for the wrapper.
            return this._connection.DbConnection;
        }
    }

    /// <summary>
    /// Gets the <see cref="TransactionalConnection"/> object associated with the transaction, or <see langword="null"/> if the transaction is no longer valid.
    /// </summary>
    /// <returns>
    /// the <see cref="TransactionalConnection"/> object associated with the transaction.
    /// </returns>
    public TransactionalConnection TransactionalConnection
    {
        get
        {
            this.CheckIfObjectIsDisposed();
            return this._connection;
        }
    }

    /// <summary>
    /// Gets the <see cref="T:System.Data.IsolationLevel"/> for this transaction.
    /// </summary>
    /// <returns>
    /// The <see cref="T:System.Data.IsolationLevel"/> for this transaction. The default is <see langword="ReadCommitted"/>.
    /// </returns>
    public override IsolationLevel IsolationLevel
    {
        get
        {
            this.CheckIfObjectIsDisposed();
            return this._transaction.IsolationLevel;
        }
    }

    /// <summary>
    /// Commits the database transaction.
    /// </summary>
    /// <exception cref="System.InvalidOperationException">The transaction has already been committed or rolled back.-or-The connection is broken.</exception>
    /// <exception cref="System.Data.Common.DbException">An error occurred while trying to commit the transaction.</exception>
    public override void Commit()
    {
        this.CheckIfObjectIsDisposed();
        // Cleared before the provider call, so it stays cleared even when Commit throws. Commands
        // created afterwards are no longer bound to this transaction.
        this._connection.ResourceManager = null;
        this._transaction.Commit();
    }

    /// <summary>
    /// Rolls back a transaction from a pending state.
    /// </summary>
    /// <exception cref="System.InvalidOperationException">The transaction has already been committed or rolled back.-or-  The connection is broken. </exception>
    /// <exception cref="System.Data.Common.DbException">An error occurred while trying to commit the transaction.</exception>
    public override void Rollback()
    {
        this.CheckIfObjectIsDisposed();
        // Cleared before the provider call for the same reason as in Commit.
        this._connection.ResourceManager = null;
        this._transaction.Rollback();
    }
    #endregion DbTransaction members
}
}
