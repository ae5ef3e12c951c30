/*
 * Bridges a System.Transactions transaction to a local ADO.NET transaction on one
 * TransactionalConnection. The constructor starts a TransactionalTransaction at the matching
 * isolation level and enlists itself as a volatile resource. The coordinator then calls Prepare,
 * followed by Commit, Rollback or InDoubt. While enlisted, Close and Dispose on the connection
 * only set the two flags here. CleanUp applies them once the outcome is known, then disposes the
 * local transaction.
 */
namespace Valvavel.Core.Persistence.Runtime
{
    using System;

    using VALVAVEL.Core.Persistence.v3._0.Resources;
    using System.Data;
    using System.Data.Common;
    using System.Transactions;

    internal sealed class TransactionalResourceManager : IEnlistmentNotification
{
    private TransactionalTransaction _transaction;
    private readonly TransactionalConfiguration _configuration;
    private bool _shouldDisposeConnection;
    private bool _shouldCloseConnection;
    private System.Transactions.Transaction _transactionOfSurroundingTransactionScope;

    public TransactionalResourceManager(TransactionalConfiguration configuration, TransactionalConnection connection, System.Transactions.Transaction transactionOfSurroundingTransactionScope)
    {
        if (configuration == null)
        {
            throw new ArgumentNullException("configuration");
        }
        if (connection == null)
        {
            throw new ArgumentNullException("connection");
        }
        if (transactionOfSurroundingTransactionScope == null)
        {
            throw new ArgumentNullException("transactionOfSurroundingTransactionScope");
        }
        System.Data.IsolationLevel isolationLevel = ConvertIsolationLevel(transactionOfSurroundingTransactionScope.IsolationLevel);
        // TransactionalConnection.BeginDbTransaction always returns a TransactionalTransaction, so
        // this cast holds.
        this._transaction = (TransactionalTransaction)connection.BeginTransaction(isolationLevel);
        this._transactionOfSurroundingTransactionScope = transactionOfSurroundingTransactionScope;
        this._configuration = configuration;
        // Enlistment comes last, after _configuration is set, because Prepare reads it. If the
        // local transaction fails to start, nothing is enlisted.
        this._transactionOfSurroundingTransactionScope.EnlistVolatile(this, EnlistmentOptions.None);
    }

    internal DbTransaction DbTransaction
    {
        // TransactionalConnection.CreateDbCommand uses this to put each new command into the local
        // transaction.
        get { return this._transaction.InternalTransaction; }
    }

    internal bool ShouldDisposeConnection
    {
        get { return this._shouldDisposeConnection; }
        set { this._shouldDisposeConnection = value; }
    }

    internal System.Transactions.Transaction Scope
    {
        get { return this._transactionOfSurroundingTransactionScope; }
    }

    internal bool ShouldCloseConnection
    {
        get { return this._shouldCloseConnection; }
        set { this._shouldCloseConnection = value; }
    }

    public void Commit(Enlistment enlistment)
    {
        if (enlistment == null)
        {
            throw new ArgumentNullException("enlistment");
        }
        try
        {
            // TransactionalTransaction.Commit clears the connection's ResourceManager first, so
            // the connection stops deferring Close and Dispose. Done is reported only after a
            // successful commit, but CleanUp runs either way.
            this._transaction.Commit();
            enlistment.Done();
        }
        finally
        {
            this.CleanUp();
        }
    }

    public void InDoubt(Enlistment enlistment)
    {
        if (enlistment == null)
        {
            throw new ArgumentNullException("enlistment");
        }
        // The outcome is only acknowledged: the local transaction is neither committed nor rolled
        // back, and CleanUp does not run.
        enlistment.Done();
    }

    public void Prepare(PreparingEnlistment preparingEnlistment)
    {
        if (preparingEnlistment == null)
        {
            throw new ArgumentNullException("preparingEnlistment");
        }
        // With no prepare command configured, the vote is prepared at once. Otherwise the command
        // runs inside the local transaction, and the vote is prepared only if it succeeds.
        if (string.IsNullOrEmpty(this._configuration.PrepareToCommitCommandText))
        {
            preparingEnlistment.Prepared();
        }
        else
        {
            try
            {
                using (DbCommand command = this.DbTransaction.Connection.CreateCommand())
                {
                    command.Transaction = this.DbTransaction;
                    command.CommandText = this._configuration.PrepareToCommitCommandText;
                    command.ExecuteNonQuery();
                }
                preparingEnlistment.Prepared();
            }
            catch
            {
                // A failing prepare command votes to roll back the whole transaction, and the
                // exception still propagates.
                preparingEnlistment.ForceRollback();
                throw;
            }
        }
    }

    public void Rollback(Enlistment enlistment)
    {
        if (enlistment == null)
        {
            throw new ArgumentNullException("enlistment");
        }
        try
        {
            this._transaction.Rollback();
            enlistment.Done();
        }
        finally
        {
            this.CleanUp();
        }
    }

    private void CleanUp()
    {
        try
        {
            // By now Commit or Rollback has cleared the connection's ResourceManager. These calls
            // therefore act on the underlying connection instead of setting the flags again. When
            // both flags are set, only Dispose runs.
            if (this.ShouldDisposeConnection)
            {
                this._transaction.TransactionalConnection.Dispose();
            }
            if (this.ShouldCloseConnection && !this.ShouldDisposeConnection)
            {
                this._transaction.TransactionalConnection.Close();
            }
        }
        finally
        {
            // The nested finally blocks dispose the local transaction and drop both references
            // even if closing or disposing the connection throws.
            try
            {
                this._transaction.Dispose();
            }
            finally
            {
                this._transaction = null;
                this._transactionOfSurroundingTransactionScope = null;
            }
        }
    }

    /// <summary>
    /// Maps each System.Transactions level to the System.Data level of the same name. Any other
    /// value throws NotSupportedException.
    /// </summary>
    private static System.Data.IsolationLevel ConvertIsolationLevel(System.Transactions.IsolationLevel level)
    {
        switch (level)
        {
            case System.Transactions.IsolationLevel.Chaos:
                return System.Data.IsolationLevel.Chaos;

            case System.Transactions.IsolationLevel.ReadCommitted:
                return System.Data.IsolationLevel.ReadCommitted;

            case System.Transactions.IsolationLevel.ReadUncommitted:
                return System.Data.IsolationLevel.ReadUncommitted;

            case System.Transactions.IsolationLevel.RepeatableRead:
                return System.Data.IsolationLevel.RepeatableRead;

            case System.Transactions.IsolationLevel.Serializable:
                return System.Data.IsolationLevel.Serializable;

            case System.Transactions.IsolationLevel.Snapshot:
                return System.Data.IsolationLevel.Snapshot;

            case System.Transactions.IsolationLevel.Unspecified:
                return System.Data.IsolationLevel.Unspecified;
        }
        throw new NotSupportedException(ExceptionResources.NotSupportedIsolationLevel);
    }
}
}
