/*
 * Abstract base for ADO.NET-backed database providers. It keeps connection-string parameters in a
 * dictionary and holds the password apart in a SecureString. It creates the provider factory and
 * DbConnection lazily, and reference-counts OpenConnection/CloseConnection so only the first open
 * and the last close touch the real connection. Local transactions nest by counting: the outermost
 * BeginTransaction starts the DbTransaction, and the final Commit or Rollback ends it, rolling
 * back if any inner level rolled back. A System.Transactions transaction can be enlisted on the
 * connection and is unregistered when it completes or on Dispose. Edits made through the indexers
 * rebuild the string and raise a flag, so the next first open pushes the new string, with the
 * password merged in, onto the DbConnection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Threading;
using System.Transactions;
using System.Collections.ObjectModel;

using Valvavel.Core.Common.Diagnostics;
using Valvavel.Core.Persistence.Configuration;
using VALVAVEL.Core.Persistence.v3._0.Resources;
using VALVAVEL.Core.Persistence.v3._0.Utilities;

using Logger = VALVAVEL.Core.Diagnostics.LoggingV4.Logger;
using LogManager = VALVAVEL.Core.Diagnostics.LoggingV4.LogManager;

namespace Valvavel.Core.Persistence.Runtime
{
    /// <summary>
    ///  基于ADO.net Provider抽象的数据库Provider的抽象基类.
    /// </summary>
    [DebuggerDisplay("Id = {_instanceId.Value}; Name = {Name}; ProviderFactoryName = {ProviderFactoryName}; IsEnlisted = {IsEnlistedInSystemTransaction}; ConnectionOpenCount = {_connectionOpenCount}")]
    public abstract class DatabaseProvider : IDatabaseProvider, IDisposable, ICloneable
    {
        #region Private Fields

        /// <summary>
        /// One logger shared by every instance; most debug calls are wrapped in IsDebugEnabled
        /// checks so their arguments are only formatted when debug logging is on.
        /// </summary>
        private static readonly Logger _log = LogManager.GetCurrentClassLogger();

        /// <summary>
        ///  数据库Provider的名字.
        /// </summary>
        protected readonly string _name;

        /// <summary>
        ///  ADO.Net Provider Factory.
        /// </summary>
        DbProviderFactory _dbProviderFactory;

        /// <summary>
        ///  拷贝构造函数使用的原始ConnectionString.
        /// </summary>
        private readonly string _orginalConnectionString;

        /// <summary>
        ///  ConnectionString是否已经被改变. 
        ///    如果改变，则需要重置DbConnection的ConnectionString.
        /// </summary>
        private bool _connectionStringHasChanged;

        /// <summary>
        ///  数据库Connection的接口.
        /// </summary>
        protected DbConnection _dbConnection;

        /// <summary>
        ///  数据库Transaction的接口.
        /// </summary>
        IDbTransaction _dbTransaction;

        /// <summary>
        /// 用于系统事务.
        /// </summary>
        private Transaction _systemTransaction;

        /// <summary>
        ///  直接使用数据库事务的调用次数.
        /// </summary>
        private int _transactionCount;

        /// <summary>
        ///  所有的事务都被提交了.
        /// </summary>
        private bool _allTransactionsCommited;

        /// <summary>
        ///  DbConnection打开的次数， 假如_connectionOpenCount >= 1， 数据库Connection是打开了的.
        /// </summary>
        protected int _connectionOpenCount;

        /// <summary>
        ///  已经清理了.
        /// </summary>
        private bool _disposed;

        /// <summary>
        ///  数据库连接字符串参数名与<see cref="DatabaseParameter">DatabaseParameter</see>的对应映射.
        /// </summary>        
        private readonly IDictionary<DatabaseParameter, string> _parameterToNameConversion;

        /// <summary>
        ///  数据库连接字符串参数.
        /// </summary>
        protected readonly IDictionary<string, string> _connectionStringParameters = new Dictionary<string, string>();

        /// <summary>
        ///  密码.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private SecureString _password;

        /// <summary>
        ///  存储密码的连接字符串参数名.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _passwordParameterName;

        /// <summary>
        ///  构造时的密码副本, 用于重置连接参数.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private SecureString _originalPassword;

        /// <summary>
        ///  构造时存储密码的连接字符串参数名.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _originalPasswordParameterName;

        /// <summary>
        ///  Opening事件的处理程序.
        /// </summary>
        private EventHandler<EventArgs> _openingEventHandler;

        /// <summary>
        ///  Opened事件的处理程序.
        /// </summary>
        private EventHandler<EventArgs> _openedEventHandler;

        /// <summary>
        ///  Closing事件的处理程序.
        /// </summary>
        private EventHandler<EventArgs> _closingEventHandler;

        /// <summary>
        ///  Closed事件的处理程序.
        /// </summary>
        private EventHandler<EventArgs> _closedEventHandler;

        /// <summary>
        /// Per-instance id that appears in the DebuggerDisplay text and in the create, dispose,
        /// open and close log lines, and is handed to DisposeDiagnostic when the finalizer runs on
        /// an undisposed instance.
        /// </summary>
        private readonly RuntimeId<DatabaseProvider> _instanceId = new RuntimeId<DatabaseProvider>();
        #endregion

        #region Public Abstract Properties

        /// <summary>
        /// 获取数据库适配器编码.
        /// </summary>
        public abstract string ProviderFactoryName
        {
            // Derived classes return the invariant name that ProviderFactory passes to
            // DbProviderFactories.GetFactory the first time it is read, unless a derived class has
            // assigned ProviderFactory itself.
            get;
        }

        /// <summary>
        ///  ADO.Net Provider combatible statement and command parameter support.
        /// </summary>
        public abstract Parameters ParameterSupport
        {
            get;
        }

        #endregion

        #region Public Abstract Methods

        /// <summary>
        ///  获取SQL渲染器.
        /// </summary>
        /// <param name="context">实体上下文.</param>
        /// <param name="columnAliasMode">列别名模式.</param>
        /// <returns>SQL渲染器.</returns>
        public abstract ISqlRenderer GetSqlRenderer(IEntityContext context, ColumnAliasMode columnAliasMode);

        /// <summary>
        ///  克隆数据库Provider.
        /// </summary>
        /// <returns>克隆的数据库Provider.</returns>
        public abstract IDatabaseProvider Clone();

        #endregion

        #region Constructors
        /// <summary>
        ///  Initializes a new instance of the <see cref="DatabaseProvider"/> class.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="name">The name.</param>
        /// <param name="connectionStringParameterConversion">
        /// The connection string parameter conversion.
        /// </param>
        protected DatabaseProvider(string connectionString, string name,
        IDictionary<DatabaseParameter, string> connectionStringParameterConversion)
        {
            // Only the parameter map is required; a null connection string is accepted, in which
            // case ParseConnectionString does nothing and ConnectionString stays empty.
            if (connectionStringParameterConversion == null)
            {
                throw new ArgumentNullException("connectionStringParameterConversion");
            }

            // The map is copied so later edits to the caller's dictionary have no effect. It must
            // be set before parsing, because ParseConnectionString translates
            // DatabaseParameter.Password and throws NotImplementedException when the map has no
            // Password entry and the string is non-null.
            _parameterToNameConversion = new Dictionary<DatabaseParameter, string>(connectionStringParameterConversion);

            // Parsing fills _connectionStringParameters, moves any password piece into _password,
            // and ends with BuildConnectionString, which sets _connectionString.
            ParseConnectionString(connectionString);

            // Keeps an independent copy of the parsed password and its parameter name, so
            // ResetConnectionStringParameters can restore them after the live SecureString has
            // been disposed or replaced.
            if (_password != null)
            {
                _originalPassword = _password.Copy();
                _originalPasswordParameterName = _passwordParameterName;
            }

            // ConnectionString at this point is rebuilt from the dictionary only, so it never
            // holds the password; a reset re-parses this string and takes the password from
            // _originalPassword instead.
            _orginalConnectionString = ConnectionString;
            _name = name;

            // Creation is logged with the instance id and thread id, so a log can pair each
            // creation with its later dispose message.
            if (_log.IsDebugEnabled)
            {
                _log.Debug("Created: InstanceId = '{0}'; ManagedThreadId = '{1}';", _instanceId.Value, Thread.CurrentThread.ManagedThreadId);
            }
        }
        #endregion

        #region System.IDisposable

        /// <summary>
        ///  Releases unmanaged and - optionally - managed resources.
        /// </summary>        
        public void Dispose()
        {
            // The full release runs first; GC.SuppressFinalize then stops the finalizer, so
            // instances disposed properly never reach the forgotten-dispose report in
            // Dispose(false).
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        ///  Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><see langword="true" /> to release both managed and unmanaged resources; <see langword="false" /> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            //解决大部分情况下Dispose模式， 也可以避免Dispose函数被调用多次的错误...
            if (_disposed == false)
            {
                // Each release step sits in a finally of the step before it, so an exception while
                // unregistering, disposing the transaction or closing the connection still lets
                // the later steps run; the passwords are wiped and _disposed is set last in every
                // case.
                if (disposing)
                {
                    try
                    {
                        // This runs while _disposed is still false, because UnregisterTransaction
                        // reads the DbConnection property, and that property would throw
                        // ObjectDisposedException once the flag is set.
                        UnregisterTransaction();
                    }
                    finally
                    {
                        try
                        {
                            // Disposes any local transaction still held, but _transactionCount is
                            // left as it is.
                            if (_dbTransaction != null)
                            {
                                _dbTransaction.Dispose();
                            }
                        }
                        finally
                        {
                            // The reference is cleared even if Dispose threw, so no later step or
                            // call sees the released transaction.
                            _dbTransaction = null;

                            try
                            {
                                // CloseConnection decrements the open count only once. With a
                                // count of 2 it leaves 1 and does not close the connection; the
                                // Dispose call below is then what releases the underlying
                                // connection.
                                if ((_dbConnection != null) && (_connectionOpenCount > 0))
                                {
                                    CloseConnection();
                                }

                                if (_dbConnection != null)
                                {
                                    // The connection is disposed and the field cleared, so nothing
                                    // left on this instance points at the released connection.
                                    _dbConnection?.Dispose();
                                    _dbConnection = null;
                                }
                            }
                            finally
                            {
                                // Both SecureStrings are wiped and disposed here. DisposePassword
                                // clears the live one, and the original copy kept for resets is
                                // disposed directly.
                                if (_password != null)
                                {
                                    DisposePassword();
                                }

                                if (_originalPassword != null)
                                {
                                    _originalPassword.Dispose();
                                    _originalPassword = null;
                                }

                                if (_log.IsDebugEnabled)
                                {
                                    _log.Debug("Disposed: InstanceId = '{0}'; ManagedThreadId = '{1}';", _instanceId.Value, Thread.CurrentThread.ManagedThreadId);
                                }
                                // The flag is set only after every step above, because those steps
                                // use members that call CheckIfObjectIsDisposed.
                                _disposed = true;
                            }
                        }
                    }
                }
                else
                {
                    // On the finalizer path the disposed flag stays false and no managed object is
                    // touched. The forgotten Dispose is only reported, in log-only mode, with the
                    // instance id.
                    DisposeDiagnostic.ReportForgottenDispose(this, _instanceId, DisposeDiagnostic.ReportType.LogOnly);
                }
            }
        }

        /// <summary>
        /// Checks if object is disposed.
        /// </summary>
        protected void CheckIfObjectIsDisposed()
        {
            // Most public and protected members call this first, so any use after Dispose throws
            // ObjectDisposedException carrying the runtime type name.
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().ToString());
            }
        }

        /// <summary>
        ///  Releases unmanaged resources and performs other cleanup operations before the <see cref="DatabaseProvider" /> is reclaimed by garbage collection
        /// </summary>
        ~DatabaseProvider()
        {
            // Runs only when Dispose was never called, because Dispose() suppresses finalization;
            // it takes the report-only branch.
            Dispose(false);
        }
        #endregion

        #region Public Events

        /// <summary>
        ///  数据库对象（如Connection）正在打开时发生.
        /// </summary>
        public event EventHandler<EventArgs> Opening
        {
            // Handlers are kept in a private delegate field so that adding or removing one after
            // Dispose throws. With normal delegate combining, a handler added twice runs twice.
            add
            {
                CheckIfObjectIsDisposed();
                _openingEventHandler += value;
            }
            remove
            {
                CheckIfObjectIsDisposed();
                _openingEventHandler -= value;
            }
        }

        /// <summary>
        ///  数据库对象（如Connection）已经打开时发生.
        /// </summary>
        public event EventHandler<EventArgs> Opened
        {
            // Same pattern as Opening; OnOpened invokes this delegate right after
            // DbConnection.Open succeeds.
            add
            {
                CheckIfObjectIsDisposed();
                _openedEventHandler += value;
            }
            remove
            {
                CheckIfObjectIsDisposed();
                _openedEventHandler -= value;
            }
        }

        /// <summary>
        ///  数据库对象（如Connection）正在关闭时发生.
        /// </summary>
        public event EventHandler<EventArgs> Closing
        {
            // Same pattern as Opening; OnClosing invokes this delegate just before the underlying
            // connection is closed.
            add
            {
                CheckIfObjectIsDisposed();
                _closingEventHandler += value;
            }
            remove
            {
                CheckIfObjectIsDisposed();
                _closingEventHandler -= value;
            }
        }

        /// <summary>
        ///  数据库对象（如Connection）已经关闭时发生.
        /// </summary>
        public event EventHandler<EventArgs> Closed
        {
            // Same pattern as Opening; OnClosed invokes this delegate after the underlying
            // connection has been closed.
            add
            {
                CheckIfObjectIsDisposed();
                _closedEventHandler += value;
            }
            remove
            {
                CheckIfObjectIsDisposed();
                _closedEventHandler -= value;
            }
        }

        #endregion

        #region IDatabaseProvider Members

        /// <summary>
        /// 获取当前的系统事务.
        /// </summary>
        /// <value>当前的系统事务.</value>
        internal Transaction Transaction
        {
            // Holds the enlisted System.Transactions transaction, and is null again once
            // UnregisterTransaction has run, either on TransactionCompleted or during Dispose.
            get
            {
                CheckIfObjectIsDisposed();
                return _systemTransaction;
            }
        }
        /// <summary>
        /// 获取是否注册了系统事务.
        /// </summary>
        /// <value>如果注册了系统事务，则为<see langword="true"/>;否则为<see langword="false"/>.</value>
        protected bool IsEnlistedInSystemTransaction
        {
            get
            {
                CheckIfObjectIsDisposed();
                // True from a successful EnlistTransaction until the transaction completes or the
                // provider is disposed.
                return _systemTransaction != null;
            }
        }

        /// <summary>
        ///  Name.
        /// </summary>
        public string Name
        {
            get
            {
                CheckIfObjectIsDisposed();
                return _name;
            }
        }

        /// <summary>
        ///  连接字符串参数.
        /// </summary>
        public string this[DatabaseParameter parameter]
        {
            // Password can never be read back: GetPassword always throws SecurityException. Any
            // other parameter is translated through the map. An unmapped DatabaseParameter throws
            // NotImplementedException, while a mapped one that is absent returns null.
            get
            {
                CheckIfObjectIsDisposed();

                if (parameter == DatabaseParameter.Password)
                {
                    return GetPassword();
                }

                return GetConnectionParameter(parameter);
            }

            // Each case updates state first, and the BuildConnectionString call below then
            // rebuilds the string and marks it changed.
            set
            {
                CheckIfObjectIsDisposed();

                switch (parameter)
                {
                    // The password goes into the SecureString under the translated name, not into
                    // the dictionary, so it never appears in ConnectionString; it only reaches the
                    // DbConnection through PrepareConnectionStringForDbConnection.
                    case DatabaseParameter.Password:
                        SetPassword(TranslateConnectionStringParameter(DatabaseParameter.Password), value);
                        break;

                    // The value is passed to PostgresOptions.SetSslPassword rather than stored in
                    // this instance's parameters, so the rebuilt ConnectionString does not contain
                    // it.
                    case DatabaseParameter.SslPassword:
                        PostgresOptions.SetSslPassword(value);
                        break;

                    default:
                        // All other parameters are translated to the provider's own name and
                        // stored as ordinary dictionary entries.
                        SetConnectionParameter(parameter, value);
                        break;
                }

                // The rebuild sets _connectionStringHasChanged whenever a password or at least one
                // parameter exists, so the next first open pushes the new string onto the
                // DbConnection.
                BuildConnectionString();
            }
        }

        /// <summary>
        /// indexer.
        /// </summary>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <returns></returns>
        public string this[string parameterName]
        {
            // Looks up the raw, provider-specific name in the dictionary. The dictionary uses the
            // default string comparer, so "Server" and "server" are different keys; a missing name
            // returns null.
            get
            {
                CheckIfObjectIsDisposed();
                return GetConnectionParameter(parameterName);
            }

            // Stores the value under the raw name as an ordinary entry, even for a password-like
            // name, and rebuilds the string.
            set
            {
                CheckIfObjectIsDisposed();
                SetConnectionParameter(parameterName, value);
                BuildConnectionString();
            }
        }

        /// <summary>
        ///  存储<see cref="DatabaseParameter">DatabaseParameter</see>和名字的映射
        /// </summary>
        /// <value>数据库映射.</value>
        public IDictionary<DatabaseParameter, string> ParameterToNameConversion
        {
            // Returns the internal copy itself, so changes made through it affect every later
            // translation.
            get
            {
                CheckIfObjectIsDisposed();
                return _parameterToNameConversion;
            }
        }

        /// <summary>
        ///  ADO.NET是否使用数据库列类型.
        /// </summary>
        public virtual bool UseDatabaseColumnTypes
        {
            // Constant, with no disposed check, so it can be read even after Dispose.
            get { return true; }
        }

        /// <summary>
        ///  ADO.Net Provider Factory.
        /// </summary>
        public virtual DbProviderFactory ProviderFactory
        {
            // The factory is resolved on first use and then cached, so ProviderFactoryName is read
            // at most once unless the setter replaces the factory.
            get
            {
                CheckIfObjectIsDisposed();

                if (_dbProviderFactory == null)
                {
                    _dbProviderFactory = DbProviderFactories.GetFactory(ProviderFactoryName);
                }

                return _dbProviderFactory;
            }

            // Lets a derived class supply the factory itself; this setter has no disposed check.
            protected set { _dbProviderFactory = value; }
        }

        /// <summary>
        /// 获取当<see cref="DatabaseProvider"/>在插入时， 是否使用HandlingCode提供的Identity Statement来得到插入记录的主键.
        /// </summary>
        /// <value>如果使用， 则为<see langword="true"/>;否则为<see langword="false"/>.</value>
        public virtual bool UseIdentityStatement
        {
            // Base default is true; derived classes override it.
            get
            {
                CheckIfObjectIsDisposed();
                return true;
            }
        }
        /// <summary>
        ///  命令组件Identity Statement.
        /// </summary>
        /// <remarks>
        ///  进行创建object时，执行相应的指令，为object建立了一个新的主键(primary key)值. 在新建record的SqlCommand后，将执行identity statement，以提取所产生的key值，来完成record的插入
        /// </remarks>
        public virtual string IdentityStatement
        {
            get
            {
                CheckIfObjectIsDisposed();
                // Base default statement; derived classes override it with their own syntax.
                return "SELECT @@IDENTITY";
            }
        }

        /// <summary>
        /// 获取默认的登录用户名.
        /// </summary>
        /// <value>默认的登录用户名.</value>
        public virtual string DefaultLoginUser
        {
            get
            {
                // Constant, with no disposed check.
                return "_login_";
            }
        }

        /// <summary>
        ///  是否使用“enlist”的连接字符串参数.
        /// </summary>
        protected virtual bool UseEnlistConnectionParameter
        {
            get
            {
                // Base default is false. When a derived class returns true, OpenConnection writes
                // Enlist=false into the DbConnection string before each first open.
                CheckIfObjectIsDisposed();
                return false;
            }
        }

        /// <summary>
        /// 是否手工移除当前连接已经注册的系统事务.
        /// </summary>
        protected virtual bool ManuallyRemoveEnlistmentFromConnection
        {
            get
            {
                // Base default is true. With it, UnregisterTransaction calls
                // DbConnection.EnlistTransaction(null) when the connection is open, to detach the
                // completed transaction.
                CheckIfObjectIsDisposed();
                return true;
            }
        }

        /// <summary>
        /// 获取是否使用整体的Identity Statement， 如INSERT INTO TABLE ... SELECT... ， 如SQL SERVER等等.
        /// </summary>
        /// <value>如果使用， 则为<see langword="true"/>;否则为<see langword="false"/>.</value>
        public virtual bool IntegratedIdentityStatement
        {
            get
            {
                // Base default is false; derived classes override it.
                CheckIfObjectIsDisposed();
                return false;
            }
        }
        /// <summary>
        /// 获取是否使用Identity Sequence， 如ORACLE.
        /// </summary>
        /// <value>
        /// 如果使用， 则为<see langword="true"/>;否则为<see langword="false"/>.
        /// </value>
        public virtual bool UseIdentitySequence
        {
            get
            {
                // Base default is false; with true, GetIdentitySequenceStatement supplies the key
                // query.
                CheckIfObjectIsDisposed();
                return false;
            }
        }

        /// <summary>
        /// 获取连接已经被打开的次数.
        /// </summary>
        /// <value>连接已经被打开的次数.</value>
        public int ConnectionOpenCount
        {
            get
            {
                CheckIfObjectIsDisposed();
                // Number of OpenConnection calls not yet matched by CloseConnection; it never goes
                // below zero because CloseConnection clamps it.
                return _connectionOpenCount;
            }
        }

        /// <summary>
        /// 获取连接的连接字符串. 
        /// </summary>
        /// <remarks>为了安全不建议使用该属性.</remarks>
        public string ConnectionString
        {
            get
            {
                CheckIfObjectIsDisposed();
                // Built only from the dictionary, so it never contains the password stored in the
                // SecureString.
                return _connectionString;
            }
        }

        /// <summary>
        ///  clone相关的内部Runtime Id.
        /// </summary>
        internal RuntimeId<DatabaseProvider> RuntimeId
        {
            // No disposed check, so the id stays readable after Dispose.
            get { return _instanceId; }
        }
        /// <summary>
        /// Starts empty and is changed only by BuildConnectionString, and only when a password or
        /// at least one parameter exists.
        /// </summary>
        private string _connectionString = string.Empty;

        /// <summary>
        ///  开始事务.
        /// </summary>
        public void BeginTransaction()
        {
            // Starts a transaction with the provider's default isolation level, or joins the one
            // already running.
            CheckIfObjectIsDisposed();

            // Null selects the BeginTransaction overload without an isolation level; the
            // connection must already be open.
            InternalBeginTransaction(null);
        }

        /// <summary>
        ///  以Isolation Level开始事务.
        /// </summary>
        /// <param name="isolationLevel">参照<see cref="IsolationLevel">IsolationLevel</see>.</param>
        public void BeginTransaction(System.Data.IsolationLevel isolationLevel)
        {
            CheckIfObjectIsDisposed();

            // The isolation level only takes effect when this call starts the outermost
            // transaction.
            InternalBeginTransaction(isolationLevel);
        }

        /// <summary>
        ///  提交事务.
        /// </summary>
        public void Commit()
        {
            CheckIfObjectIsDisposed();

            // Throws when no local transaction is running, including after the outermost level has
            // already been committed or rolled back.
            if (_dbTransaction == null)
            {
                throw new InvalidOperationException(String.Format(CultureInfo.InvariantCulture, ExceptionResources.NoActiveTransaction, _name));
            }

            // Each Commit closes one nesting level opened by BeginTransaction.
            _transactionCount--;

            _log.Debug("_transactionCount={0}", _transactionCount);

            // Only the outermost level ends the DbTransaction; inner commits just count down.
            if (_transactionCount == 0)
            {
                // Any inner Rollback clears this flag. Example: Begin, Begin, Rollback (count 1,
                // flag false), then Commit brings the count to 0 and rolls back instead of
                // committing.
                if (_allTransactionsCommited)
                {
                    _dbTransaction.Commit();
                    _dbTransaction = null;
                }
                else
                {
                    _dbTransaction.Rollback();
                    _dbTransaction = null;
                }
            }
        }

        /// <summary>
        /// 回退(撤消)事务.
        /// </summary>
        public void Rollback()
        {
            CheckIfObjectIsDisposed();

            if (_dbTransaction == null)
            {
                throw new InvalidOperationException(String.Format(CultureInfo.InvariantCulture, ExceptionResources.NoActiveTransaction, _name));
            }

            // Each Rollback closes one nesting level.
            _transactionCount--;

            _log.Debug("_transactionCount={0}", _transactionCount);

            // At the outermost level the database transaction is rolled back at once and released.
            if (_transactionCount == 0)
            {
                //回滚在这里...
                _dbTransaction.Rollback();
                _dbTransaction = null;
            }
            else
            {
                // An inner rollback only marks the whole transaction so that the final Commit
                // rolls it back.
                _allTransactionsCommited = false;
            }
        }

        /// <summary>
        ///  注册系统事务.
        /// </summary>
        public void EnlistTransaction(Transaction transaction)
        {
            // There is no disposed check here, but the DbConnection access below performs one.
            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }

            // Enlisting again in the same transaction does nothing; a different transaction while
            // one is active throws.
            if ((_systemTransaction != null) && (_systemTransaction != transaction))
            {
                throw new ArgumentException(ExceptionResources.AlreadyEnlistedInAnotherTransaction);
            }

            // Only a provider with no current enlistment whose AllowEntlistedTransaction hook
            // allows it is enlisted; otherwise the call returns silently.
            if ((_systemTransaction == null) && AllowEntlistedTransaction())
            {
                // Logs the transaction's id and status before it is attached to the connection.
                TraceTransactionEnlistment(transaction);

                //注册事务到Connection...
                DbConnection.EnlistTransaction(transaction);

                // The field is set only after the connection accepted the transaction, so a failed
                // EnlistTransaction leaves the provider unenlisted.
                _systemTransaction = transaction;

                // When the system transaction completes, the handler calls UnregisterTransaction,
                // which detaches this handler and clears the field.
                transaction.TransactionCompleted += SystemTransaction_TransactionCompleted;

                // Registers this provider with EntityTransactionScope as having an enlisted
                // connection.
                EntityTransactionScope.RegisterEnlistedConnection(this);
            }
        }

        /// <summary>
        ///  清除连接参数.
        /// </summary>
        public void ClearConnectionStringParameters()
        {
            // Keeps _originalPassword, so a later ResetConnectionStringParameters can still
            // restore the password.
            CheckIfObjectIsDisposed();

            // The live password is wiped before the parameters are cleared.
            DisposePassword();

            _connectionStringParameters.Clear();

            // With no password and no parameters left, BuildConnectionString makes no change to
            // the stored string or the changed flag.
            BuildConnectionString();
        }

        /// <summary>
        /// 重置连接参数.
        /// </summary>
        public void ResetConnectionStringParameters()
        {
            // Returns the parameters to what the constructor parsed, including the password.
            CheckIfObjectIsDisposed();

            // The current password and parameters are dropped before re-parsing, so no edit made
            // since construction survives.
            DisposePassword();

            _connectionStringParameters.Clear();

            // The stored original string holds no password, so parsing it only refills the
            // dictionary and rebuilds ConnectionString.
            ParseConnectionString(_orginalConnectionString);

            // The password is restored from its own copy, which stays in place for later resets.
            if (_originalPassword != null)
            {
                _password = _originalPassword.Copy();
                _passwordParameterName = _originalPasswordParameterName;
            }

            // Forces the next first open to push the restored string, because
            // BuildConnectionString may not have set the flag.
            _connectionStringHasChanged = true;
        }

        /// <summary>
        /// 转换连接字符串参数.
        /// </summary>
        /// <param name="parameter">要转换的<see cref="DatabaseParameter"/>参数.</param>
        /// <returns>数据库的连接字符串参数.</returns>
        public string TranslateConnectionStringParameter(DatabaseParameter parameter)
        {
            // Maps a DatabaseParameter to this provider's own parameter name, such as the name
            // used for the password.
            CheckIfObjectIsDisposed();

            string connectionStringParameter;

            // A mapped entry returns the provider's name; an unmapped parameter falls through to
            // the NotImplementedException.
            if (_parameterToNameConversion.TryGetValue(parameter, out connectionStringParameter))
            {
                return connectionStringParameter;
            }

            throw new NotImplementedException(string.Format(CultureInfo.InvariantCulture, "DatabaseParameter '{0}' not found.", parameter));
        }

        /// <summary>
        /// 打开连接.
        /// </summary>
        public virtual void OpenConnection()
        {
            // Nested calls only count up; the real DbConnection is opened only when the count goes
            // from 0 to 1.
            CheckIfObjectIsDisposed();

            if (_log.IsDebugEnabled)
            {
                _log.Debug("Begin OpenConnection(); ProviderName: '{0}'; ConnectionOpenCount: '{1}'; InstanceId: '{2}'; ManagedThreadId = '{3}'; ", _name, _connectionOpenCount, _instanceId.Value, Thread.CurrentThread.ManagedThreadId);
            }

            // Handles a string change while the connection is open. Example: open (count 1), then
            // set a parameter through an indexer, then open again; the connection is closed here
            // and reopened below with the new string.
            if ((_connectionOpenCount != 0) && _connectionStringHasChanged)
            {
                _log.Error("_connectionOpenCount != 0) && _connectionStringHasChanged; mismatch between OpenConnection() and CloseConnection(), closing connection.");

                // Forcing the count to 1 makes the following CloseConnection reach 0 and actually
                // close, however many opens were outstanding.
                _connectionOpenCount = 1;

                CloseConnection();
            }

            // Only the first open pushes the string, opens the connection, raises the events and
            // enlists a system transaction.
            if (_connectionOpenCount == 0)
            {
                // Copies the rebuilt string, with the password added back from the SecureString,
                // onto the existing DbConnection, then clears the flag.
                if (_connectionStringHasChanged)
                {
                    /* 因为Password没有存储在ConnectionString, CheckDbConnectionStringChanged中检查不到有关Password变化. */
                    DbConnection.ConnectionString = PrepareConnectionStringForDbConnection(ConnectionString);
                    _connectionStringHasChanged = false;
                }

                // If the DbConnection is already open, Open and the Opening/Opened events are
                // skipped, but the count is still incremented, so the matching close will close
                // it.
                if (DbConnection.State == ConnectionState.Open) //Yes, Ado.Net default behavior... (Bad Behavior?)
                {
                    _log.Trace("IDbConnection is still open!");
                }
                else
                {
                    // Only when a derived class asks for it and a string exists is Enlist=false
                    // written into the connection's own string before opening.
                    if (UseEnlistConnectionParameter && !String.IsNullOrEmpty(ConnectionString))
                    {
                        //避免假事务.
                        AddEnlistmentParameter();
                    }

                    // Opening runs before Open and Opened after it; if Open throws, Opened is not
                    // raised and the count is not incremented.
                    OnOpening();
                    DbConnection.Open();
                    OnOpened();
                }

                // The count becomes 1 here, before any enlistment, so a failure while enlisting
                // still leaves the connection counted as open.
                _connectionOpenCount++;

                //有事务. (系统利用new TransactionScope()设置)
                if (EntityTransactionScopeJournal.RootEntityTransactionScopeHasSystemTransaction())
                {
                    EnlistTransaction(Transaction.Current);
                }
            }
            else
            {
                // A nested open does no work beyond counting.
                _connectionOpenCount++;
            }

            if (_log.IsDebugEnabled)
            {
                _log.Debug("End OpenConnection(); ProviderName: '{0}'; ConnectionOpenCount: '{1}'; InstanceId: '{2}'; ManagedThreadId = '{3}'; ", _name, _connectionOpenCount, _instanceId.Value,

                          Thread.CurrentThread.ManagedThreadId);
            }
        }

        /// <summary>
        /// 关闭连接.
        /// </summary>
        public virtual void CloseConnection()
        {
            // The matching close for OpenConnection; the count is decremented before any check.
            CheckIfObjectIsDisposed();

            _connectionOpenCount--;

            if (_log.IsDebugEnabled)
            {
                _log.Debug("Begin CloseConnection(); ProviderName: '{0}'; ConnectionOpenCount: '{1}'; InstanceId: '{2}'; ManagedThreadId = '{3}'; ", _name, _connectionOpenCount, _instanceId.Value,

                           Thread.CurrentThread.ManagedThreadId);
            }

            // An extra close would drive the count negative, so it is clamped to 0 and the
            // last-close steps below still run.
            if (_connectionOpenCount < 0)
            {
                _log.Debug("_connectionOpenCount < 0; mismatch between OpenConnection() and CloseConnection()");

                _connectionOpenCount = 0;
            }

            // Only the last close rolls back open transactions and closes the real connection.
            if (_connectionOpenCount == 0)
            {
                //没有对事务进行RollBack...
                while (_transactionCount > 0)
                {
                    Rollback();
                }

                // A connection that was never created needs no close and raises no Closing/Closed
                // events.
                if (_dbConnection != null)
                {
                    OnClosing();

                    //Use dbConnection === null so that we are able to close connection when a system transaction is running...
                    CloseUnderliningDbConnection(false);

                    OnClosed();
                }
            }

            if (_log.IsDebugEnabled)
            {
                _log.Debug("End CloseConnection(); ProviderName: '{0}'; ConnectionOpenCount: '{1}'; InstanceId: '{2}'; ManagedThreadId = '{3}'; ", _name, _connectionOpenCount, _instanceId.Value,

                           Thread.CurrentThread.ManagedThreadId);
            }
        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// 关闭底层数据库连接. 
        /// </summary>
        /// <param name="beforeDisposeSystemTransaction">是否先注销系统事务.</param>
        internal virtual void CloseUnderliningDbConnection(bool beforeDisposeSystemTransaction)
        {
            // With true the connection is left open and only the log line is written; the base
            // CloseConnection always passes false.
            if ((_dbConnection != null) && !beforeDisposeSystemTransaction)
            {
                _dbConnection.Close();
            }

            _log.Debug("Underlying connection closed for  InstanceId: '{0}'", _instanceId.Value);
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// 用于myISAM MySQL, TramsactionNow... TableAdapter等.
        /// </summary>
        public virtual string BuildInsertStatementWihIdentityStatement(string commandText, Collection<PropertyToColumnAssignmentConfiguration> primaryKeyList)
        {
            // Base version always throws; only derived classes that override it support this
            // insert form.
            throw new NotImplementedException();
        }
        /// <summary>
        /// 获取相关的Field的位置.
        /// </summary>
        /// <param name="schemaRow">DataSet Schema Row</param>
        /// <returns></returns>
        public virtual int GetFieldIndex(DataRow schemaRow)
        {
            // Reads the column ordinal from a GetSchemaTable row; a value that is not a boxed int
            // throws InvalidCastException.
            return (int)schemaRow[SchemaTableColumn.ColumnOrdinal];
        }

        /// <summary>
        /// 该列是否系统只读列， 用于Insert和Update刷新本地ReadOnly属性.
        /// </summary>
        public virtual bool IsDatabaseFieldReadOnly(DataRow schemaRowForCurrentField, bool isAutoincrement)
        {
            // Base version returns the schema row's IsReadOnly value; isAutoincrement has no
            // effect here.
            return (bool)schemaRowForCurrentField[SchemaTableOptionalColumn.IsReadOnly];
        }

        /// <summary>
        /// 该列是否数据库可null列.
        /// </summary>
        public virtual bool IsDbTypeNullable(DataRow schemaRowForCurrentField)
        {
            // Returns the schema row's AllowDBNull value; a DBNull there would fail the cast.
            return (bool)schemaRowForCurrentField[SchemaTableColumn.AllowDBNull];
        }

        /// <summary>
        /// 创建Command的接口. 
        /// </summary>        
        public virtual IDbCommand NewCommand()
        {
            // Uses the DbConnection property, which creates the connection on first use but does
            // not open it.
            CheckIfObjectIsDisposed();

            IDbCommand command = DbConnection.CreateCommand();

            // Every command gets the QueryCommandTimeout from the settings.
            SetCommandTimeout(command);

            // Attaches the running local transaction, so commands run inside the transaction
            // started by BeginTransaction.
            if (_dbTransaction != null)
            {
                command.Transaction = _dbTransaction;
            }

            return command;
        }

        /// <summary>
        /// 用默认的SqlCommand Constructor, 创建命令的接口.
        /// 不能做CommandText检查，  下推的原因.
        /// 如查询操作, Procedure等.
        /// </summary>        
        public IDbCommand NewCommand(string sqlSelect)
        {
            // Builds on NewCommand, so the text-based command gets the same timeout and
            // transaction.
            CheckIfObjectIsDisposed();

            IDbCommand command = NewCommand();

            // The text is assigned as given, with no check on its content.
            command.CommandText = sqlSelect;

            return command;
        }

        /// <summary>
        /// 创建Data Adapter的接口.
        /// </summary>
        public IDbDataAdapter NewAdapter()
        {
            CheckIfObjectIsDisposed();

            // The adapter comes from the factory and is not bound to this connection or
            // transaction; the caller wires its commands.
            return ProviderFactory.CreateDataAdapter();
        }

        /// <summary>
        /// 获取数据库Schema.
        /// </summary>
        /// <returns><see cref="DataTable">DataTable</see>格式的 数据库Schema列表.</returns>
        public DataTable GetSchema()
        {
            CheckIfObjectIsDisposed();

            // Runs against the current DbConnection, which this call does not open.
            return DbConnection.GetSchema();
        }

        /// <summary>
        /// 获取特定collection名字的schema.
        /// </summary>
        /// <param name="collectionName">The collection name.</param>
        /// <returns><see cref="DataTable">DataTable</see>格式的Schema列表.</returns>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        public DataTable GetSchema(string collectionName)
        {
            CheckIfObjectIsDisposed();

            // Filters the schema by the given collection name.
            return DbConnection.GetSchema(collectionName);
        }

        /// <summary>
        /// 获取特定collection名字的schema.
        /// </summary>
        /// <param name="collectionName">collectionName.</param>
        /// <param name="restrictionValues">The restriction values.</param>
        /// <returns><see cref="DataTable">DataTable</see>格式的Schema列表.</returns>
        public DataTable GetSchema(string collectionName, string[] restrictionValues)
        {
            CheckIfObjectIsDisposed();

            // restrictionValues further filter the collection, in the order the provider defines
            // for it.
            return DbConnection.GetSchema(collectionName, restrictionValues);
        }

        /// <summary>
        ///  根据数据查询结果得到数据库Table的Schema信息
        /// </summary>
        /// <param name="sqlSelect">Sql 查询语言（“select column as col_alias from table;”）.</param>
        /// <returns>Schema.</returns>
        public virtual DataTable GetSchemaTable(string sqlSelect)
        {
            // The query must alias its columns as needed, because the schema comes straight from
            // the reader's columns.
            CheckIfObjectIsDisposed();

            /*为减少冗余， 列必须为Sql Select语句中所定义的Schema.*/

            using (IDbCommand command = NewCommand(sqlSelect))
            {
                try
                {
                    // SchemaOnly returns column metadata without running for rows, and KeyInfo
                    // adds key and base-column details.
                    using (IDataReader dataReader = command.ExecuteReader(CommandBehavior.SchemaOnly | CommandBehavior.KeyInfo))
                    {
                        // The schema DataTable is detached from the reader, so it can be returned
                        // after the reader is disposed.
                        return dataReader.GetSchemaTable();
                    }
                }
                catch (Exception exception)
                {
                    // Any failure, including a closed connection, is wrapped with the SQL text and
                    // the command.
                    throw new EntityStorageException(String.Format(CultureInfo.InvariantCulture, "GetSchemaTable failed; sqlSelect({0}", sqlSelect), exception, command);
                }
            }
        }

        /// <summary>
        /// 创建<see cref="IDbDataParameter">IDbDataParameter</see>.
        /// </summary>        
        /// <param name="command">Command.</param>
        /// <param name="parameterName">Parameter的名字.</param>
        /// <param name="value">Value of the Parameter.</param>
        /// <param name="schemaInfo">参数的DataTable Schema.</param>
        /// <returns>Parameter.</returns>
        public virtual System.Data.IDbDataParameter CreateParameter(IDbCommand command, string parameterName, object value, DataRow schemaInfo)
        {
            // The command must be a DbCommand, otherwise the cast throws InvalidCastException.
            CheckIfObjectIsDisposed();

            // The parameter is created by the command but not added to it; the caller adds it.
            DbParameter parameter = ((DbCommand)(command)).CreateParameter();

            parameter.ParameterName = parameterName;
            // A null value becomes DBNull.Value, the ADO.NET form of a database null.
            parameter.Value = value ?? DBNull.Value;

            if (schemaInfo != null)
            {
                // Size and nullability come from the schema row only when one is given; derived
                // classes override OnSetSchemaInfo.
                OnSetSchemaInfo(parameter, schemaInfo);
            }

            return parameter;
        }

        /// <summary>
        /// 创建<see cref="IDbDataParameter">IDbDataParameter</see>.
        /// </summary>
        /// <param name="command">Command.</param>
        /// <param name="name">Name of the paramater.</param>
        /// <param name="value">Value of the parameter.</param>
        /// <param name="type">Type of the parameter.</param>
        /// <param name="size">Maximum size in characters for string parameters.</param>
        /// <param name="direction">Direction of the parameter.</param>
        /// <returns>System.Data.IDbDataParameter.</returns>
        public IDbDataParameter CreateParameter(IDbCommand command, string name, Object value, DbType type, Int32 size, ParameterDirection direction)
        {
            CheckIfObjectIsDisposed();

            // Same pattern as the schema-based overload, but type, size and direction are set
            // explicitly.
            DbParameter parameter = ((DbCommand)(command)).CreateParameter();

            parameter.ParameterName = name;
            parameter.Value = value ?? DBNull.Value;
            parameter.Direction = direction;
            parameter.DbType = type;
            // Size is set as given, for example 0 or -1 when the caller has no fixed length.
            parameter.Size = size;

            return parameter;
        }

        /// <summary>
        ///  获取Identity Sequence Statement.
        /// </summary>        
        public virtual string GetIdentitySequenceStatement(string tableName)
        {
            CheckIfObjectIsDisposed();

            // Example: table name "Orders" gives "SELECT OrdersSequence.NextVal AS ID"; the name
            // is inserted as given, without quoting.
            return string.Format(CultureInfo.InvariantCulture, "SELECT {0}Sequence.NextVal AS ID", tableName);
        }

        #endregion

        #region Protected Methods
        /// <summary>
        ///  设置连接参数(如:Login, Password, Database, Server等)
        /// </summary>
        /// <param name="databaseParameter">标准<see cref="DatabaseParameter">DatabaseParameter</see>.</param>
        /// <param name="value">连接参数的值.</param>
        protected virtual void SetConnectionParameter(DatabaseParameter databaseParameter, string value)
        {
            // Translates the standard parameter to the provider's own name, then stores it under
            // that name.
            SetConnectionParameter(TranslateConnectionStringParameter(databaseParameter), value);
        }

        /// <summary>
        /// 是否允许注册系统事务. 
        /// 假如连接没有系统事务， 则忽略该参数. 是缺省的行为.
        /// 使用SqlServer TableAdapter向导, 默认"Enlist"设置为“false"， 以防自动启动系统事务.
        /// </summary>
        /// <returns></returns>
        protected virtual bool AllowEntlistedTransaction()
        {
            // Base default is true; EnlistTransaction checks this hook before enlisting the
            // connection.
            return true;
        }
        ///<summary>
        /// 克隆操作
        ///</summary>
        ///<param name="databaseProvider"></param>
        ///<returns></returns>
        protected virtual IDatabaseProvider OnClone(DatabaseProvider databaseProvider)
        {
            // Called from a derived Clone with a newly constructed provider, which it fills from
            // this instance.
            if (databaseProvider == null)
            {
                throw new ArgumentNullException("databaseProvider");
            }

            // The clone gets separate SecureString copies of the current password, as both its
            // live and its original password, so a reset on the clone restores this provider's
            // current password.
            if (_password != null)
            {
                databaseProvider._password = _password.Copy();
                databaseProvider._passwordParameterName = _passwordParameterName;
                databaseProvider._originalPassword = _password.Copy();
                databaseProvider._originalPasswordParameterName = _passwordParameterName;
            }

            // The clone's own parsed parameters are replaced by this provider's current ones.
            databaseProvider._connectionStringParameters.Clear();

            foreach (KeyValuePair<string, string> connectionStringParameter in _connectionStringParameters)
            {
                databaseProvider._connectionStringParameters.Add(
                    (string)connectionStringParameter.Key.Clone(),
                    (string)connectionStringParameter.Value.Clone());
            }

            return databaseProvider;
        }

        /// <summary>
        /// OnSetSchemaInfo处理. 
        /// 主要是java-.Net在ado.net的规范下数据类型里的差异, 差异与ADO.NET数据规范有关. 如Postgress中char(10)的是指字符长度，而MSSQLServer中是指字节长度（尽管后者是ascii编码数据类型）...还有int2等..
        /// 在派生类MSSQLProvider中， 已经处理了该情况.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <param name="schemaInfo">The schema info.</param>
        protected virtual void OnSetSchemaInfo(DbParameter parameter, DataRow schemaInfo)
        {
            // Copies nullability and size from the schema row; a DBNull in ColumnSize or
            // AllowDBNull would fail the casts.
            parameter.IsNullable = (bool)schemaInfo[SchemaTableColumn.AllowDBNull];
            parameter.Size = (int)schemaInfo[SchemaTableColumn.ColumnSize];
            parameter.SourceColumnNullMapping = (bool)schemaInfo[SchemaTableColumn.AllowDBNull];
        }

        /// <summary>
        ///  OpeningEvent.
        /// </summary>
        protected virtual void OnOpening()
        {
            // Logs the ambient Transaction.Current, which may be null, before the connection
            // opens.
            _log.Trace("OnOpening");

            TraceTransactionEnlistment(System.Transactions.Transaction.Current);

            // The handler is copied to a local first, so a handler removed between the null check
            // and the call cannot cause a NullReferenceException.
            EventHandler<EventArgs> handler = _openingEventHandler;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        ///  OpenedEvent.
        /// </summary>
        protected virtual void OnOpened()
        {
            // Raised only after DbConnection.Open has returned successfully.
            EventHandler<EventArgs> handler = _openedEventHandler;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        ///  ClosingEvent.
        /// </summary>
        protected virtual void OnClosing()
        {
            // Raised on the last close, before the underlying connection is closed.
            _log.Trace("OnClosing");

            EventHandler<EventArgs> handler = _closingEventHandler;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        ///  ClosedEvent.
        /// </summary>
        protected virtual void OnClosed()
        {
            // Raised after CloseUnderliningDbConnection has returned.
            EventHandler<EventArgs> handler = _closedEventHandler;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        ///  设置连接参数(如:Login, Password, Database, Server等)
        /// </summary>
        /// <param name="parameterName">数据库相关的parameter名.</param>
        /// <param name="value">连接参数的值.</param>        
        protected virtual void SetConnectionParameter(string parameterName, string value)
        {
            // Adds the entry or overwrites an existing one with the same, case-sensitive, name.
            _connectionStringParameters[parameterName] = value;
        }

        /// <summary>
        ///  原始Db Connection (ADO.NET Object).
        /// </summary>
        protected DbConnection DbConnection
        {
            get
            {
                CheckIfObjectIsDisposed();

                // The connection is created on first access and gets the current string with the
                // password added back, so creation needs the factory to resolve.
                if (_dbConnection == null)
                {
                    _dbConnection = ProviderFactory.CreateConnection();
                    _dbConnection.ConnectionString = PrepareConnectionStringForDbConnection(ConnectionString);
                }

                return _dbConnection;
            }
        }

        /// <summary>
        ///  ADO.NET DB Transaction.
        /// </summary>
        protected IDbTransaction DbTransaction
        {
            // The active local transaction, or null outside one; derived classes may read it or
            // replace it.
            get
            {
                CheckIfObjectIsDisposed();

                return _dbTransaction;
            }

            set
            {
                CheckIfObjectIsDisposed();

                _dbTransaction = value;
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Translates the standard parameter first, so an unmapped one throws
        /// NotImplementedException.
        /// </summary>
        private string GetConnectionParameter(DatabaseParameter parameter)
        {
            return GetConnectionParameter(TranslateConnectionStringParameter(parameter));
        }

        /// <summary>
        /// 获取连接参数(如:Login, Password, Database, Server等)
        /// </summary>
        /// <param name="parameterName">数据库的参数名字.</param>
        /// <returns>参数值.</returns>
        private string GetConnectionParameter(string parameterName)
        {
            string result;
            // On a miss TryGetValue leaves result null, so absent parameters read as null.
            _connectionStringParameters.TryGetValue(parameterName, out result);
            return result;
        }

        /// <summary>
        /// 构建连接字符串. 专为ADO.NET连接准备, 但为了向下兼容保留ConnectionString函数.
        /// </summary>
        protected void BuildConnectionString()
        {
            // Rebuilds only when a password or at least one parameter exists; otherwise the
            // previous string and flag are left as they are.
            if ((_password != null) || (_connectionStringParameters.Count > 0))
            {
                // DbConnectionStringBuilder formats each pair, quoting values where needed.
                DbConnectionStringBuilder connectionStringBuilder = new DbConnectionStringBuilder();

                foreach (KeyValuePair<string, string> connectionStringParameter in _connectionStringParameters)
                {
                    connectionStringBuilder[connectionStringParameter.Key] = connectionStringParameter.Value;
                }

                // The password is not written into this string; it is added only when a string is
                // prepared for the DbConnection.
                _connectionString = connectionStringBuilder.ConnectionString;
                // Tells OpenConnection to push this string onto the DbConnection at the next first
                // open.
                _connectionStringHasChanged = true;

                connectionStringBuilder.Clear();
            }
        }

        /// <summary>
        /// 解析连接字符串.
        /// </summary>
        private void ParseConnectionString(string connectionString)
        {
            // A null string leaves all state unchanged; an empty one yields no pieces with '=' and
            // only rebuilds.
            if (connectionString != null)
            {
                // Splits into name=value pieces on every ';'.
                string[] connectionStringParameters = connectionString.Split(';');

                // The password name must be mapped, or this throws NotImplementedException.
                string passwordParameterName = TranslateConnectionStringParameter(DatabaseParameter.Password);

                string shortPasswordParameterName;

                // The short password name is optional; with no mapping, only the full name is
                // treated as a password.
                bool hasShortPassword = _parameterToNameConversion.TryGetValue(DatabaseParameter.ShortPassword,

                                                                               out shortPasswordParameterName);

                foreach (string parameter in connectionStringParameters)
                {
                    // Each piece is split at its first '=' only, so a value may contain '='.
                    // Pieces without '=', such as the empty one in "Server=db;;", are dropped.
                    string[] nameAndValue = parameter.Split(new[] { '=' }, 2);

                    // ReSharper disable PossibleNullReferenceException
                    if (nameAndValue.Length == 2)
                    {
                        // The name is trimmed for the password comparison only.
                        string trimmedName = nameAndValue[0].Trim();

                        // Case-insensitive invariant compare. Example: with a ShortPassword
                        // mapping "Pwd", the piece "PWD=abc" becomes the password and is kept out
                        // of the dictionary.
                        if (String.Compare(trimmedName, passwordParameterName, true, CultureInfo.InvariantCulture) == 0 || (hasShortPassword && (String.Compare(trimmedName, shortPasswordParameterName, true, CultureInfo.InvariantCulture) == 0)))
                        {
                            // The password is stored under the trimmed name as it was spelled in
                            // the input; a later password piece replaces an earlier one.
                            SetPassword(trimmedName, nameAndValue[1]);
                        }
                        else
                        {
                            // Other pieces keep their untrimmed name and value; a repeated name
                            // keeps the last value.
                            _connectionStringParameters[nameAndValue[0]] = nameAndValue[1];
                        }
                    }

                    // ReSharper restore PossibleNullReferenceException
                }

                // One rebuild after all pieces are read fills ConnectionString and sets the
                // changed flag.
                BuildConnectionString();
            }
        }

        /// <summary>
        /// 抛出一个异常.
        /// </summary>
        /// <returns></returns>
        private static string GetPassword()
        {
            // Always throws, so the Password indexer getter can never return the password.
            throw new SecurityException();
        }


        /// <summary>
        /// 设置密码.
        /// </summary>
        /// <param name="passwordParameterName">ADO.NET 数据库连接参数.</param>
        /// <param name="password">密码.</param>
        private void SetPassword(string passwordParameterName, string password)
        {
            // Any earlier password is wiped before it is replaced.
            DisposePassword();

            // The name is recorded even when password is null, which leaves _password null.
            _passwordParameterName = passwordParameterName;

            if (password != null)
            {
                // The password is copied into the SecureString one character at a time.
                _password = new SecureString();

                foreach (var t in password)
                {
                    _password.AppendChar(t);
                }
            }
        }
        /// <summary>
        /// 清理密码.
        /// </summary>
        private void DisposePassword()
        {
            // Clear zeroes the contents before Dispose, and the field is nulled so the other null
            // checks treat the password as absent.
            if (_password != null)
            {
                _password.Clear();
                _password.Dispose();
                _password = null;
            }
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// Explicit ICloneable implementation that forwards to the abstract Clone.
        /// </summary>
        object ICloneable.Clone()
        {
            return Clone();
        }

        #endregion

        #region Private methods
        /// <summary>
        /// 开始事务.
        /// </summary>
        /// <param name="isolationLevel">The isolation level.</param>
        private void InternalBeginTransaction(System.Data.IsolationLevel? isolationLevel)
        {
            // A transaction needs an open connection, so OpenConnection must come before
            // BeginTransaction.
            if (_connectionOpenCount == 0)
            {
                throw new InvalidOperationException(String.Format(CultureInfo.InvariantCulture, ExceptionResources.ConnectionNotOpen, _name));
            }

            _log.Debug("_transactionCount={0}", _transactionCount);

            // Only the outermost begin creates the DbTransaction; nested begins only count, and
            // their isolation level is not applied.
            if (_transactionCount == 0)
            {
                //开始事务.
                _dbTransaction = isolationLevel == null

                                     ? DbConnection.BeginTransaction()

                                     : DbConnection.BeginTransaction(isolationLevel.Value);

                // A new outermost transaction starts in the committable state; an inner Rollback
                // clears it.
                _allTransactionsCommited = true;
            }

            // Each begin must be matched by one Commit or Rollback before the count returns to 0.
            _transactionCount++;
        }

        /// <summary>
        /// 设置对命令的超时.
        /// </summary>
        /// <param name="command">命令对象.</param>
        protected static void SetCommandTimeout(IDbCommand command)
        {
            // ReSharper disable PossibleNullReferenceException
            if (command == null)
            {
                // The null check runs before the command is touched.
                throw new ArgumentNullException("command");
            }

            // ReSharper restore PossibleNullReferenceException

            command.CommandTimeout = Valvavel.Core.Persistence.Properties.Settings.Default.QueryCommandTimeout;
        }

        /// <summary>
        /// 跟踪注册事务日志.
        /// </summary>
        /// <param name="transaction">The transaction.</param>
        private static void TraceTransactionEnlistment(Transaction transaction)
        {
            // Logs the transaction's creation time, status and ids, or a trace line when none is
            // given.
            if (transaction != null)
            {
                TransactionInformation transactionInformation = transaction.TransactionInformation;

                _log.Debug(CultureInfo.InvariantCulture,

                           "Transaction Enlistment: CreationTime: {0}; Status: {1}; LocalIdentifier: {2}; DistributedIdentifier: {3};", transactionInformation.CreationTime, transactionInformation.Status, transactionInformation.LocalIdentifier, transactionInformation.DistributedIdentifier);
            }
            else
            {
                _log.Trace("No Transaction Enlistment.");
            }
        }

        /// <summary>
        /// System Transaction_s the transaction completed.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Transactions.TransactionEventArgs"/> instance containing the event data.</param>
        private void SystemTransaction_TransactionCompleted(object sender, TransactionEventArgs e)
        {
            // Raised when the enlisted system transaction completes, whether committed or aborted.
            UnregisterTransaction();
        }

        /// <summary>
        /// 注销事务.
        /// </summary>
        private void UnregisterTransaction()
        {
            // Does nothing when no system transaction is enlisted, so repeated calls from the
            // handler and from Dispose are harmless.
            if (_systemTransaction != null)
            {
                // The handler is detached and the field cleared before the connection is touched,
                // so a throwing EnlistTransaction(null) still leaves the provider unenlisted.
                _systemTransaction.TransactionCompleted -= SystemTransaction_TransactionCompleted;

                _systemTransaction = null;

                // The connection is detached only when it is open; on a closed one this step is
                // skipped.
                if (ManuallyRemoveEnlistmentFromConnection && (DbConnection.State == ConnectionState.Open))
                {
                    DbConnection.EnlistTransaction(null);
                }
            }
        }

        /// <summary>
        /// 把密码添加到连接字符串.
        /// </summary>
        /// <param name="connectionBuilder">The connection builder.</param>
        private void AddPasswordToConnectionString(DbConnectionStringBuilder connectionBuilder)
        {
            // A missing password leaves the builder unchanged.
            if (_password != null)
            {
                // The SecureString is copied into an unmanaged BSTR so it can be turned into the
                // plain string the builder needs.
                IntPtr charactersPointer = Marshal.SecureStringToBSTR(_password);

                connectionBuilder.Add(_passwordParameterName, Marshal.PtrToStringBSTR(charactersPointer));
                // The BSTR is zeroed and freed right after the string has been taken from it.
                Marshal.ZeroFreeBSTR(charactersPointer);
            }
        }

        /// <summary>
        /// 添加注册参数.
        /// </summary>
        private void AddEnlistmentParameter()
        {
            // Add "Enlist=false" to ConnectionString...
            DbConnectionStringBuilder connectionBuilder = new DbConnectionStringBuilder();
            // Starts from the connection's current string, which already includes the password and
            // any earlier changes.
            connectionBuilder.ConnectionString = DbConnection.ConnectionString;
            connectionBuilder["Enlist"] = false;
            // The result passes again through the password and FinalizeConnectionString steps
            // before it is assigned.
            DbConnection.ConnectionString = PrepareConnectionStringForDbConnection(connectionBuilder);
            connectionBuilder.Clear();
        }

        /// <summary>
        /// 为DbConnection准备连接字符串.
        /// </summary>
        private string PrepareConnectionStringForDbConnection(string connectionString)
        {
            // The plain string is parsed into a builder so the password and the derived-class
            // changes can be applied as key/value pairs.
            DbConnectionStringBuilder connectionBuilder = new DbConnectionStringBuilder();

            connectionBuilder.ConnectionString = connectionString;

            // Delegates to the builder overload, which adds the password and runs
            // FinalizeConnectionString.
            string result = PrepareConnectionStringForDbConnection(connectionBuilder);

            connectionBuilder.Clear();

            return result;
        }

        /// <summary>
        /// 为DbConnection准备连接字符串.
        /// </summary>
        /// <param name="connectionBuilder">The connection builder.</param>
        private string PrepareConnectionStringForDbConnection(DbConnectionStringBuilder connectionBuilder)
        {
            // The password is added first, so a FinalizeConnectionString override sees the
            // complete set of parameters.
            AddPasswordToConnectionString(connectionBuilder);

            // Hook where derived classes adjust the builder; the base version changes nothing.
            FinalizeConnectionString(connectionBuilder);

            // The builder's formatted string is what the DbConnection receives.
            return connectionBuilder.ConnectionString;
        }

        /// <summary>
        /// 挂钩先于SqlConnectionStringBuilder的处理.
        /// </summary>
        /// <param name="connectionBuilder">The connection builder.</param>
        protected virtual void FinalizeConnectionString(DbConnectionStringBuilder connectionBuilder)
        {
        }
        #endregion
    }
}
