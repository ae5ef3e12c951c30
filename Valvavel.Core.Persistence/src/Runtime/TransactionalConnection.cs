namespace Valvavel.Core.Persistence.Runtime
{
    using System;
    using System.Data.Common;
    using System.Transactions;
    using System.Data;
    using System.Diagnostics;
    using System.Data.SqlClient;
    using Valvavel.Core.Common.Diagnostics;
    using VALVAVEL.Core.Persistence.v3._0.Resources;

    /// <summary>
    /// Transactional implementation of <see cref="IDbConnection"/> interface.
    /// </summary>
    [DebuggerDisplay("Id = {_instanceId.Value}; ")]
    public sealed class TransactionalConnection
		: DbConnection
    {
        #region Fields
        #region Static

        /// <summary>
        /// One lock shared by all instances on all threads, so opening connections is serialized
        /// across the whole process.
        /// </summary>
        private static readonly object _openingLock = new object();

        #endregion
        #region Instance

        bool _disposed;
        DbConnection _dbConnection;
        readonly TransactionalConfiguration _configuration;
        TransactionalResourceManager _resourceManager;

        /// <summary>
        /// Shown in the debugger and used to identify an instance that was finalized without being
        /// disposed.
        /// </summary>
        readonly RuntimeId<TransactionalConnection> _instanceId = new RuntimeId<TransactionalConnection>();
        #endregion

        #endregion

        #region Constructor Declarations
        /// <summary>
        /// Initializes a new instance of the <see cref="TransactionalConnection"/> class.
        /// </summary>
        /// <param name="configuration">Configuration parameters.</param>        
        public TransactionalConnection(TransactionalConfiguration configuration)
            : this(configuration, "")
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TransactionalConnection"/> class.
        /// </summary>
        /// <param name="configuration">Configuration parameters.</param>        
        /// <param name="connectionString">Connection string of the underlying database provider.</param>
        public TransactionalConnection(TransactionalConfiguration configuration, string connectionString)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }
            _configuration = configuration; 

            // Fails when the invariant name is not registered, so a bad configuration surfaces
            // when the object is created, not when it is opened.
            DbProviderFactory factory =
                DbProviderFactories.GetFactory(_configuration.ProviderName);

            this._dbConnection = factory.CreateConnection();
            // The parameterless constructor passes an empty string, so ConnectionString must be
            // set before Open.
            this._dbConnection.ConnectionString = connectionString;
        }
        #endregion Constructor Declarations

        #region Methods
		/// <summary>
		/// Releases the unmanaged resources used by the <see cref="T:System.Data.Common.DbConnection"/> and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!this._disposed)
                {
                    if (disposing)
                    {
                        // While enlisted, disposal is handed to the resource manager, which
                        // disposes the connection after commit or rollback. The early return
                        // leaves _disposed false, so the connection stays usable until then.
                        // base.Dispose still runs through the finally block.
                        if (this._resourceManager != null)
                        {
                            this._resourceManager.ShouldDisposeConnection = true;
                            return;
                        }
                        else if (this._dbConnection != null)
                        {
                            try
                            {
                                this._dbConnection.Dispose();
                            }
                            finally
                            {
                                this._dbConnection = null;
                            }
                        }
                    }
                    else
                    {
                        // Finalizer path: managed objects may already be finalized, so nothing is
                        // touched and the missed Dispose is only logged.
                        DisposeDiagnostic.ReportForgottenDispose(this, this._instanceId, DisposeDiagnostic.ReportType.LogOnly);
                    }

                    this._disposed = true;
                }
            }
            finally
            {
                // Runs on every path, including the deferred one and when the inner Dispose
                // throws.
                base.Dispose(disposing);
            }
        }

        private void CheckIfObjectIsDisposed()
        {
            if (this._disposed)
            {
                throw new ObjectDisposedException(this.GetType().ToString());
            }
        }
        #endregion Methods

        #region Properties
        /// <summary>
        /// Non-null means enlisted. Close, Dispose and CreateDbCommand change behaviour while it is
        /// set.
        /// </summary>
        internal TransactionalResourceManager ResourceManager
        {
            [DebuggerStepThrough]
            get
            {
                this.CheckIfObjectIsDisposed();
                return this._resourceManager;
            }
            set
            {
                this.CheckIfObjectIsDisposed();
                this._resourceManager = value;
            }
        }
		/// <summary>
		/// Gets or sets the string used to open the connection.
		/// </summary>
		/// <returns>
		/// The connection string used to establish the initial connection. The exact contents of the connection string depend on the specific data source for this connection. The default value is an empty string.
		/// </returns>
        public override string ConnectionString
        {
            [DebuggerStepThrough]
            get
            {
                this.CheckIfObjectIsDisposed();
                return this._dbConnection.ConnectionString;
            }

            [DebuggerStepThrough]
            set
            {
                this.CheckIfObjectIsDisposed();
                this._dbConnection.ConnectionString = value;
            }
        }
		/// <summary>
		/// Gets the name of the database server to which to connect.
		/// </summary>
		/// <returns>
		/// The name of the database server to which to connect. The default value is an empty string.
		/// </returns>
        public override string DataSource
        {
            [DebuggerStepThrough]
            get
            {
                this.CheckIfObjectIsDisposed();
                return this._dbConnection.DataSource;
            }
        }
		/// <summary>
		/// Gets the name of the current database after a connection is opened, or the database name specified in the connection string before the connection is opened.
		/// </summary>
		/// <returns>
		/// The name of the current database or the name of the database to be used after a connection is opened. The default value is an empty string.
		/// </returns>
        public override string Database
        {
            [DebuggerStepThrough]
            get
            {
                this.CheckIfObjectIsDisposed();
                return this._dbConnection.Database;
            }
        }
		/// <summary>
		/// Gets a string that represents the version of the server to which the object is connected.
		/// </summary>
		/// <returns>
		/// The version of the database. The format of the string returned depends on the specific type of connection you are using.
		/// </returns>
		public override string ServerVersion
		{
			[DebuggerStepThrough]
			get
			{
				this.CheckIfObjectIsDisposed();
                return this._dbConnection.ServerVersion;
			}
		}
		/// <summary>
		/// Gets a string describing the state of the connection.
		/// </summary>
		/// <returns>
		/// The state of the connection. The format of the string returned depends on the specific type of connection you are using.
		/// </returns>
        public override ConnectionState State
        {
            [DebuggerStepThrough]
            get
            {
                this.CheckIfObjectIsDisposed();
                return this._dbConnection.State;
            }
        }

        internal DbConnection DbConnection
        {
            [DebuggerStepThrough]
            get
            {
                this.CheckIfObjectIsDisposed();
                return this._dbConnection;
            }
        }

		/// <summary>
		/// Gets the time to wait while trying to establish a connection before terminating the attempt and generating an error.
		/// </summary>
		/// <returns>
		/// The time (in seconds) to wait for a connection to open. The default value is determined by the specific type of connection that you are using.
		/// </returns>
		public override int ConnectionTimeout
		{
			get { return this._dbConnection.ConnectionTimeout; }
		}

        #endregion Properties

        #region IDbConnection Members
		/// <summary>
		/// Not supported.
		/// </summary>
		/// <param name="databaseName"></param>
        public override void ChangeDatabase(String databaseName)
        {
            this.CheckIfObjectIsDisposed();
            // Changing the database is always rejected, even on an open connection.
            throw new NotSupportedException();
        }
		/// <summary>
		/// Opens a database connection with the property settings specified by the <see cref="P:System.Data.Common.DbConnection.ConnectionString"/>.
		/// </summary>
		/// <exception cref="T:System.ObjectDisposedException">
		/// The connection object has been disposed.
		/// </exception>
        public override void Open()
        {
            this.CheckIfObjectIsDisposed();
            // Calling Open on an open connection does nothing. The state check sits outside the
            // lock, so two threads sharing one instance can both reach the inner Open.
            if (this._dbConnection.State != ConnectionState.Open)
            {
                lock (_openingLock)
                {
                    this._dbConnection.Open();
                }
            }
        }
		/// <summary>
		/// Enlists in the specified transaction.
		/// </summary>
		/// <param name="transaction">The transaction to enlist in, or <see langword="null"/> to drop the current enlistment.</param>
		/// <exception cref="T:System.ArgumentException">
		/// The connection is already enlisted in another transaction.
		/// </exception>
		/// <exception cref="T:System.ObjectDisposedException">
		/// The connection object has been disposed.
		/// </exception>
        public override void EnlistTransaction(System.Transactions.Transaction transaction)
        {
            this.CheckIfObjectIsDisposed();
            if (transaction == null)
            {
                // Drops the enlistment only. The resource manager and its provider transaction are
                // left as they are.
                this._resourceManager = null;
            }
            else
            {
                if (this.ResourceManager != null)
                {
                    // Enlisting again in the same transaction does nothing. Any other transaction
                    // is refused.
                    if (this.ResourceManager.Scope != transaction)
                    {
                        throw new ArgumentException(ExceptionResources.AlreadyEnlistedInAnotherTransaction);
                    }
                }
                else
                {
                    // The manager begins a provider transaction on the inner connection straight
                    // away. Most providers require that connection to be open by then.
                    this.ResourceManager = new TransactionalResourceManager(this._configuration, this, transaction);
                }
            }
        }
		/// <summary>
		/// Closes the connection to the database. This is the preferred method of closing any open connection.
		/// </summary>
		/// <remarks>
		///		<para>
		///			While the connection is enlisted in a transaction, closing is deferred until the transaction has completed.
		///		</para>
		///		<para>
		///			You can call <see cref="M:System.Data.Common.DbConnection.Close"/> more than one time.
		///		</para>
		/// </remarks>
		/// <exception cref="T:System.ObjectDisposedException">
		///		The connection object has been disposed.
		/// </exception>
        public override void Close()
        {
            this.CheckIfObjectIsDisposed();
            if (this._resourceManager != null)
            {
                // Closing is deferred. The resource manager closes the connection after the
                // outcome, unless it is also due to be disposed. Repeated calls only set the flag
                // again.
                this._resourceManager.ShouldCloseConnection = true;
            }
            else if (this._dbConnection != null)
            {
                this._dbConnection.Close();
            }
        }

        protected override DbTransaction BeginDbTransaction(System.Data.IsolationLevel isolationLevel)
        {
            // Commit or Rollback on this wrapper clears the connection's ResourceManager before
            // acting on the provider transaction.
            return new TransactionalTransaction(this, isolationLevel);
        }

        protected override DbCommand CreateDbCommand()
        {
            // The command belongs to the inner provider connection, so its Connection is not this
            // wrapper.
            DbCommand command = this._dbConnection.CreateCommand();
            if (this._resourceManager != null)
            {
                // While enlisted, every command is bound to the pending provider transaction. Many
                // providers reject commands on a connection that has a pending transaction when
                // Transaction is left unset.
                command.Transaction = this._resourceManager.DbTransaction;
            }

            return command;
        }

        public override DataTable GetSchema()
        {
            return this._dbConnection.GetSchema();
        }

        public override DataTable GetSchema(string collectionName)
        {
            return this._dbConnection.GetSchema(collectionName);
        }

        public override DataTable GetSchema(string collectionName, string[] restrictionValues)
        {
            return this._dbConnection.GetSchema(collectionName, restrictionValues);
        }
        #endregion IDbConnection Members
    }
}
