/*
 * Runs a unit of entity work inside an EntityTransaction and, once saving starts, a
 * System.Transactions TransactionScope. The constructor picks Required or RequiresNew from the
 * journal, checks the complete mode and the options against the enclosing scopes, and then becomes
 * Current through a service locator scope. It creates its entity transactions and registers itself
 * in EntityTransactionScopeJournal. PrepareForSaving, called directly or through
 * PrepareRootScopeForSaving, creates the system scope on the root and enlists providers that have
 * open connections. Complete only sets a flag; Dispose then commits or rolls back, disposes the
 * system scope, waits for its completion event and unwinds the journal, context and Current
 * registrations.
 */
using Valvavel.Core.Common.Diagnostics;
using VALVAVEL.Core.Diagnostics.LoggingV4;
using VALVAVEL.Core.Persistence.v3._0.Configuration;
using VALVAVEL.Core.Persistence.v3._0.Resources;
using System;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Transactions;
using Valvavel.Core.Common;
using Valvavel.Core.Persistence.Exceptions;
using Valvavel.Core.Persistence.Runtime;
using Valvavel.Core.Persistence.Transactions;

namespace Valvavel.Core.Persistence
{
    /// <summary>
    /// <para>
    /// An <b>EntityTransactionScope</b> is needed, whenever the result of common methods called on certain 
    /// persistables (ToDataTable, Save, ToObject, etc.) needs to be used on a working database or when objects need
    /// to be save at once.
    /// </para>
    /// </summary>
    /// <example>
    /// <code>
    /// // We are in a database repository class.
    /// var entityContext = this.EntityContext;
    /// 
    /// using (var transactionScope = new EntityTransactionScope(entityContext, new EntityTransactionScopeOptions
    /// {
    ///        TransactionCreationMode = TransactionCreationMode.Immediate, // make sure transaction is created AT ONCE; otherwise default: On Demand
    ///        EntityTransactionScopeOption = EntityTransactionScopeOption.Required,// started on demand // or RequiresNew
    /// }))
    /// {
    ///    var cmd = new CommandText("select * from Countries where shortname=:shortname", new {shortname = "D"});
    ///    var entity = entityContext.GetAutoObject<Country>(cmd).ToObject();
    ///    
    ///    entity.Name = "A new name";
    ///
    ///    entityContext.Save(); // will save changes in a transaction on demand if there are changes
    ///
    ///    transactionScope.Complete(); // implicitly commit transaction
    /// } 
    /// </code>
    /// </example>
    [DebuggerDisplay(@"Id = {_instanceId.Value}; IsRoot = {_isRoot}; NestingLevel = {_nestingLevel}; Complete = {_complete}; TransactionScopeCreated = {_systemTransactionScope != null}; CompleteMode = {CompleteMode}")]
    public class EntityTransactionScope : IDisposable
    {
        #region Declarations
        private static readonly Logger _log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Null until the constructor's last steps set it from the journal. The finalizer reports a
        /// forgotten Dispose only when it is set, so a scope whose constructor threw is not
        /// reported.
        /// </summary>
        private readonly int? _nestingLevel;
        private bool _complete; // indicates whether the transaction should be commited or rolled back
        private bool _disposed; // whether this TransactionScope instance has been disposed
        /// <summary>
        /// Created only after the complete-mode and options checks, so Current still returns the
        /// enclosing scope during those checks. It is disposed and cleared last in Dispose.
        /// </summary>
        private Scope<EntityTransactionScope> _scope; // service locator scope, which provides the Current instance here
        /// <summary>
        /// The scope's own entity transaction. Dispose commits it when Complete was called and
        /// rolls it back otherwise.
        /// </summary>
        private readonly EntityTransaction _entityTransaction;
        /// <summary>
        /// Set only when the journal reports that this scope holds the root entity transaction.
        /// PrepareForSaving enlists it in the system transaction, and Dispose rolls it back if that
        /// never happened.
        /// </summary>
        private readonly EntityTransaction _enlistedEntityTransaction;
        /// <summary>
        /// Null until CreateSystemTransactionScope creates one. It stays null for a Required scope
        /// that finds an ambient transaction already present.
        /// </summary>
        private TransactionScope _systemTransactionScope;
        private readonly EntityTransactionScopeOptions _entityTransactionScopeOptions;
        private readonly EntityTransactionScopeOption _entityTransactionScopeOption;
        /// <summary>
        /// Set on the first PrepareForSaving of a scope that holds the root entity transaction.
        /// Later calls then skip the preparation, and Dispose skips the rollback of
        /// _enlistedEntityTransaction.
        /// </summary>
        private bool _systemTransactionScopeHandled;
        private readonly IEntityContext _entityContext;
        /// <summary>
        /// Set only for RequiresNew, where it keeps the cloned context current for the lifetime of
        /// the scope.
        /// </summary>
        private readonly EntityContextScope _entiyContextScope;
        private readonly bool _containsRootEntityTransaction;
        private readonly bool _isRoot;
        private static TransactionOptions _transactionOptions;
        /// <summary>
        /// TransactionOptions is a struct, so each instance copies the static default. A non-null
        /// SystemTransactionOptions in the options replaces this copy.
        /// </summary>
        private readonly TransactionOptions _scopeTransactionOptions = _transactionOptions;
        /// <summary>
        /// Callback type run by Sideline.
        /// </summary>
        public delegate void SidelineEntityTransaction();
        #endregion

        
        static EntityTransactionScope()
        {
            // ReadCommitted, instead of the Serializable level that TransactionScope uses by
            // default.
            _transactionOptions = new TransactionOptions { IsolationLevel = IsolationLevel.ReadCommitted };
        }

       
        /// <summary>
        /// This and the other public constructors use SaveOnDispose, and where no context is passed
        /// they use EntityContextScope.SafeCurrent. Only internal callers can choose another
        /// CompleteMode.
        /// </summary>
        public EntityTransactionScope()
            : this(EntityContextScope.SafeCurrent, null, CompleteMode.SaveOnDispose)
        {
          
        }

      
        public EntityTransactionScope(IEntityContext entityContext)
            : this(entityContext, null, CompleteMode.SaveOnDispose)
        {
     
        }

        public EntityTransactionScope(IEntityContext entityContext, EntityTransactionScopeOptions entityTransactionScopeOptions)
            : this(entityContext, entityTransactionScopeOptions, CompleteMode.SaveOnDispose)
        {
            
        }

        public EntityTransactionScope(EntityTransactionScopeOptions entityTransactionScopeOptions)
            : this(EntityContextScope.SafeCurrent, entityTransactionScopeOptions, CompleteMode.SaveOnDispose)
        {
        }

        /// <summary>
        /// Internal entry point for a chosen CompleteMode, such as SaveOnParentsDispose for a
        /// nested scope.
        /// </summary>
        internal EntityTransactionScope(CompleteMode completeMode)
            : this(EntityContextScope.SafeCurrent, null, completeMode)
        { }

        /// <summary>
        /// Identifies the instance in log lines, in the debugger display and in forgotten-dispose
        /// reports.
        /// </summary>
        private readonly RuntimeId<EntityTransactionScope> _instanceId = new RuntimeId<EntityTransactionScope>();

        internal EntityTransactionScope(IEntityContext entityContext, EntityTransactionScopeOptions entityTransactionScopeOptions, CompleteMode completeMode)
        {
            if (entityContext == null)
                throw new ArgumentNullException("entityContext");

            // When a Sideline marker is the journal's top element, the new scope must not join the
            // outer transaction, so it becomes RequiresNew. Otherwise it is Required.
            bool entityTransactionScopeSideline = EntityTransactionScopeJournal.TopElementIsEntityTransactionScopeSideline();

            _entityTransactionScopeOption = entityTransactionScopeSideline ? EntityTransactionScopeOption.RequiresNew : EntityTransactionScopeOption.Required;

            _entityTransactionScopeOptions = entityTransactionScopeOptions;

            _isRoot = EntityTransactionScopeJournal.IsRootEntityTransactionScope(_entityTransactionScopeOption);

            _containsRootEntityTransaction = EntityTransactionScopeJournal.IsRootEntityTransaction(_entityTransactionScopeOption);

            // Runs before _scope is created, so Current is still the enclosing scope and serves as
            // the parent for the mode check.
            CheckAllowedCompleteMode(_isRoot, Current, completeMode);

            if (_entityTransactionScopeOption == EntityTransactionScopeOption.RequiresNew)
            {
                // A RequiresNew scope works on the context returned by GetClonedContext, made
                // current through its own EntityContextScope.
                _entityContext = GetClonedContext(entityContext);
                _entiyContextScope = new EntityContextScope(_entityContext, true);
            }
            else _entityContext = entityContext;

            if (entityTransactionScopeOptions != null)
            {
                if (entityTransactionScopeOptions.SystemTransactionOptions != null) {
                    _scopeTransactionOptions = entityTransactionScopeOptions.SystemTransactionOptions.Value;
                }
            }

            // Like the mode check, this runs while Current is still the enclosing scope, so
            // RootScope resolves only among the outer scopes.
            CheckAllowedTransactionOptions();

            // From here on this instance is Current, and Parent and RootScope include it.
            _scope = new Scope<EntityTransactionScope>(this, false);
            if (_containsRootEntityTransaction)
            {
                // The scope that holds the root entity transaction gets an extra entity
                // transaction with its own volatile manager. Inside a Sideline that manager is
                // given no parent, so it is not chained to the outer volatile manager.
                _enlistedEntityTransaction = new EntityTransaction(completeMode, EntityTransaction.Current, true);
                VolatileTransactionManager enlistedTransactionManager = entityTransactionScopeSideline ? null : VolatileTransactionManager.Current;
                _enlistedEntityTransaction.EnlistVolatile(new VolatileTransactionManager(_enlistedEntityTransaction, enlistedTransactionManager, true), Transactions.EnlistmentOptions.None);

            }

            // The scope's own transaction is chained to EntityTransaction.Current and enlisted
            // with the current volatile manager.
            _entityTransaction = new EntityTransaction(completeMode, EntityTransaction.Current);
            _entityTransaction.EnlistVolatile(new VolatileTransactionManager(_entityTransaction, VolatileTransactionManager.Current), Transactions.EnlistmentOptions.None);


            // With Immediate creation, the system transaction is started at once and the journal
            // records the Transaction.Current that PrepareForSaving leaves behind. Otherwise a
            // RequiresNew scope is registered without a transaction, and a Required scope with the
            // ambient transaction, if there is one.
            if (_entityTransactionScopeOptions != null && _entityTransactionScopeOptions.TransactionCreationMode == TransactionCreationMode.Immediate)
            {
                PrepareForSaving();
                EntityTransactionScopeJournal.RegisterEntityTransactionScope(this, Transaction.Current);
            }
            else
            {
                EntityTransactionScopeJournal.RegisterEntityTransactionScope(this,
                    _entityTransactionScopeOption == EntityTransactionScopeOption.RequiresNew ? null : Transaction.Current);
            }

            // Read after this scope is registered with the journal.
            _nestingLevel = EntityTransactionScopeJournal.NumberOfStackedEntityTransactionScopes;
            
            if (_log.IsDebugEnabled)
            {
                _log.Debug("Created: InstanceId = '{0}'; ManagedThreadId = '{1}'; NestingLevel = '{2}'; CompleteMode = '{3}'", _instanceId.Value, Thread.CurrentThread.ManagedThreadId, _nestingLevel, completeMode);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!_disposed) // ignore that Dispose is called again (eg. using statement will call dispose again)
            {
                // Only the explicit path touches transactions and the journal. The finalizer path,
                // with disposing false, only reports the missed Dispose.
                if (disposing)
                {

                    // Captured before the entity transaction completes, for the debug line written
                    // when the system scope is disposed. It stays null when debug logging is off
                    // or there is no ambient transaction.
                    System.Transactions.TransactionInformation tranInfo = null; 
                    try
                    {
                        if (_log.IsDebugEnabled)
                        {
                            if (Transaction.Current != null)
                            {
                                tranInfo = Transaction.Current.TransactionInformation;
                            }
                        }
                        // begin dispose

                        CompleteEntityTransaction();

                        // Reached only if the entity commit did not throw. After a failed commit,
                        // the system scope is disposed without Complete, so the system transaction
                        // rolls back.
                        CompleteSystemTransaction();
                    }
                    finally
                    {
                       
                        try
                        {
                            if (_systemTransactionScope != null)
                            {
                                // The event is created together with the system scope, so a
                                // completion that fires before this wait stays signalled.
                                if (_systemTransactionCompletedEvent == null)
                                    _systemTransactionCompletedEvent = new AutoResetEvent(false);

                                if (_log.IsDebugEnabled)
                                {
                                     if (tranInfo != null)
                                     {
                                        _log.Debug(CultureInfo.InvariantCulture, "Disposing System.TransactionScope: CreationTime: {0}; Status: {1}; LocalIdentifier: {2}; DistributedIdentifier: {3};",
                                            tranInfo.CreationTime, tranInfo.Status, tranInfo.LocalIdentifier, tranInfo.DistributedIdentifier);
                                    }                                   

                                }

                                // Disposing the scope ends the system transaction. WaitOne then
                                // blocks until Current_TransactionCompleted signals, so the
                                // cleanup below runs only after the outcome is known.
                                _systemTransactionScope.Dispose();
                                _log.Trace("System.TransactionScope disposed...waiting for complete event");
                                _systemTransactionCompletedEvent.WaitOne();
                                _log.Trace("Waiting for complete event done");
                            }
                        }
                        catch (TransactionAbortedException ex)
                        {

                            // An abort whose inner message contains the matched database text
                            // becomes an InvalidDatabaseConfigurationException that names
                            // max_prepared_transactions. Any other abort is wrapped in an
                            // EntityTransactionAbortedException.
                            if (ex.InnerException != null)
                            {
                                if (ex.InnerException.Message.Contains(
                                    "55000: vorbereitete Transaktionen sind abgeschaltet"))
                                {
                                    _log.Error("Fehler in der Postgres Configuration 'max_prepared_transactions' should set to 100", ex);

                                    throw new InvalidDatabaseConfigurationException(
                                        "Fehler in der Postgres Configuration 'max_prepared_transactions' should set to 100",
                                        "'max_prepared_transactions' should set to 100", "max_prepared_transactions");
                                }
                            }

                            _log.Error("TransactionAbortedException: '{0}'", ex);
                            throw new EntityTransactionAbortedException(ExceptionResources.EntityTransactionAborted, ex);
                        }
                        finally
                        {
                          
                            // Closed on every path, aborts included.
                            if (_systemTransactionCompletedEvent != null)
                            {
                                _systemTransactionCompletedEvent.Close();
                            }
                          
                            _systemTransactionScope = null;
                            
                            // end dispose
                            try
                            {
                                // if an enlisted entity transaction is available but not explicitly committed rollback will be called here
                                if (_containsRootEntityTransaction && !_systemTransactionScopeHandled)
                                {
                                    _enlistedEntityTransaction.Rollback();
                                }
                            }
                            finally
                            {
                                // Each later cleanup step sits in its own finally, so a failing
                                // rollback, context disposal or journal removal still lets the
                                // remaining steps run and marks the instance as disposed.
                                try
                                {
                                    if (_entiyContextScope != null)
                                        _entiyContextScope.Dispose();
                                }
                                finally
                                {
                                    try
                                    {
                                        EntityTransactionScopeJournal.UnregisterEntityTransactionScope(this);
                                    }
                                    finally
                                    {
                                        _disposed = true;

                                        // dispose service locator scope
                                        if (_scope != null)
                                        {
                                            // Done last, so this instance stays Current throughout
                                            // the earlier cleanup steps.
                                            _scope.Dispose();
                                            _scope = null;
                                        }

                                        _log.Debug("EntityTransactionScope disposed; InstanceId = '{0}'; NestingLevel = '{1}';", _instanceId.Value, _nestingLevel);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Only a scope whose constructor ran to the end, and so has a nesting level,
                    // is reported. No transaction work runs from the finalizer.
                    if (_nestingLevel != null)
                        DisposeDiagnostic.ReportForgottenDispose(this, _instanceId, DisposeDiagnostic.ReportType.Default);
                }
            }
        }

        /// <summary>
        /// Created with the system scope and signalled by Current_TransactionCompleted. Dispose
        /// waits on it after disposing the system scope.
        /// </summary>
        AutoResetEvent _systemTransactionCompletedEvent;

        /// <summary>
        /// Subscribed to Transaction.Current.TransactionCompleted when the system scope is created.
        /// The null check covers a completion that arrives when no event exists.
        /// </summary>
        void Current_TransactionCompleted(object sender, TransactionEventArgs e)
        {
            _log.Trace(
                "TransactionCompletedEvent fired 'LocalIdentifier: {0}; DistributedIdentifier: {1};'",
                e.Transaction.TransactionInformation.LocalIdentifier,
                e.Transaction.TransactionInformation.DistributedIdentifier);
            if (_systemTransactionCompletedEvent != null)
            {
                _systemTransactionCompletedEvent.Set();
            }
        }

        /// <summary>
        /// Guards the members that must not be used after Dispose.
        /// </summary>
        private void CheckIfObjectIsDisposed()
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().ToString());
        }

        /// <summary>
        /// Reached only when Dispose was not called, since Dispose suppresses finalization.
        /// </summary>
        ~EntityTransactionScope()
        {
            Dispose(false);
        }

        /// <summary>
        /// Every time an EntityTransactionScope is created the Current instance is initialized. When Nested EntityTransactionScopes are created,
        /// the outer instance can be accessed through the Parent property. The Current instance is an EntityTransactionScope and not null
        /// when a database transaction is active.
        /// </summary>
        public static EntityTransactionScope Current
        {
            // Delegates to the service locator scope that each instance registers in its
            // constructor.
            get { return Scope<EntityTransactionScope>.Current; }
        }

        /// <summary>
        /// Can be used to get the parent EntityTransactionScope when multiple scopes are nested.
        /// </summary>
        internal EntityTransactionScope Parent
        {
            get
            {
                CheckIfObjectIsDisposed();
                // Throws ObjectDisposedException on a disposed scope.
                return _scope.Parent;
            }
        }

        internal RuntimeId<EntityTransactionScope> RuntimeId
        {
            get { return _instanceId; }
        }

        internal static EntityTransactionScope RootScope
        {
            get
            {
                // Walks from Current up through the parents and returns the first scope marked
                // IsRoot; if none is found, the outermost scope is returned unchecked. For A
                // containing B containing C, where only A is root, the walk starts at C, passes B
                // and returns A. If B is also a root, B is returned.
                EntityTransactionScope currentScope = Current;
                if (currentScope == null)
                    return null;

                while (currentScope.Parent != null)
                {
                    if (currentScope.IsRoot)
                        return currentScope;

                    currentScope = currentScope.Parent;
                }

                return currentScope;
            }
        }

        private EntityTransaction EntityTransaction
        {
            get
            {
                CheckIfObjectIsDisposed();
                return _entityTransaction;
            }
        }

        /// <summary>
        /// Read from the entity transaction, without the disposed check.
        /// </summary>
        internal CompleteMode CompleteMode
        {
            get { return _entityTransaction.CompleteMode; }
        }

        internal bool IsRoot
        {
            get
            {
                CheckIfObjectIsDisposed();
                return _isRoot;
            }
        }

        public static void Sideline(SidelineEntityTransaction sidelineEntityTransaction)
        {
            // Registers a sideline marker and runs the callback with a cloned context current. A
            // scope constructed while the marker is the journal's top element becomes RequiresNew.
            // The marker is removed in the finally block, even if the callback throws.
            if (sidelineEntityTransaction == null)
                throw new ArgumentNullException("sidelineEntityTransaction");

            try
            {
                EntityTransactionScopeJournal.RegisterSidelineEntityTransactionScope();
                using (new EntityContextScope(GetClonedContext(EntityContextScope.SafeCurrent), true))
                {
                    sidelineEntityTransaction();
                }
            }
            finally
            {
                EntityTransactionScopeJournal.UnregisterSidelineEntityTransactionScope();
            }
        }

        public void Complete()
        {
            CheckIfObjectIsDisposed();
            // Only records the decision. The commit, or the rollback when this is never called,
            // happens in Dispose.
            _complete = true;
        }

        /// <summary>
        /// An enlisted connection is not disposed, when the transaction is disposed. It has to be disposed explicidly.
        /// </summary>
        internal static void RegisterEnlistedConnection(DatabaseProvider databaseProvider)
        {
            if (databaseProvider == null)
                throw new ArgumentNullException("databaseProvider");

            // Outside any scope nothing is registered. A provider whose transaction differs from
            // the root scope's journal transaction is also ignored.
            EntityTransactionScope rootScope = RootScope;
            if (rootScope == null)
            {
                return;
            }

            if (EntityTransactionScopeJournal.GetCorrespondingTransaction(rootScope) != databaseProvider.Transaction)
                return;

            // The root scope's own enlisted transaction is preferred, then
            // EntityTransaction.RootTransaction. Having neither is an error.
            EntityTransaction trans = rootScope._enlistedEntityTransaction ?? EntityTransaction.RootTransaction;

            if (trans == null)
                throw new InvalidOperationException(ExceptionResources.NoRootEntityTransactionFound);

            trans.RegisterEnlistedConnection(databaseProvider);
        }

        /// <summary>
        /// We have to call PrepareForSaving before changes occur. I assume this can happen wihout the knowledge of EntityPersistenceManager.
        /// So we provide this interface to call it manually from an external class.
        /// </summary>
        internal static void PrepareRootScopeForSaving()
        {
            EntityTransactionScope rootScope = RootScope;

            // A state change with no scope at all throws. Otherwise preparation always goes
            // through the root scope, whichever nested scope is current.
            if (rootScope == null)
                throw new InvalidOperationException(ExceptionResources.EntityStateChangeOutsideTransaction);

            rootScope.PrepareForSaving();
        }

        internal void PrepareForSaving()
        {
            CheckIfObjectIsDisposed();

            // On the first call on the scope that holds the root entity transaction, the flag is
            // set, the system scope is created, the journal's scopes learn of the new transaction,
            // the enlisted entity transaction joins it, and providers with open connections are
            // enlisted.
            if (!_systemTransactionScopeHandled && _containsRootEntityTransaction)
            {
                _systemTransactionScopeHandled = true;

                CreateSystemTransactionScope();

                // Passes Current, the innermost scope, which may differ from this root.
                EntityTransactionScopeJournal.AdjustEntityTransactionScopesWithNewTransaction(Current);

                _enlistedEntityTransaction.EnlistInSystemTransaction();

                EnlistDatabaseProviders(_entityContext);
            }
            else if (!_systemTransactionScopeHandled && _isRoot)
            {
                if (Transaction.Current == null)
                {
                    throw new InvalidOperationException(ExceptionResources.NoAmbientSystemTransactionFound);
                }
                EnlistDatabaseProviders (_entityContext);
             
            }
        }

        private void CreateSystemTransactionScope()
        {
            if (_systemTransactionScope == null)
            {
                // A TransactionScope is created only when there is no ambient transaction or the
                // scope is RequiresNew. A Required scope inside an ambient transaction gets no
                // scope of its own.
                if (Transaction.Current == null || _entityTransactionScopeOption == EntityTransactionScopeOption.RequiresNew)
                {
                    // RequiresNew maps to the System.Transactions option of the same name, and
                    // everything else maps to Required.
                    var transactionScopeOption = _entityTransactionScopeOption == EntityTransactionScopeOption.RequiresNew ? System.Transactions.TransactionScopeOption.RequiresNew : System.Transactions.TransactionScopeOption.Required;

                    if (_entityTransactionScopeOptions != null)
                    {
                        if (_entityTransactionScopeOptions.SystemTransactionScopeTimeout != null)
                        {
                            // The configured isolation level is kept and only the timeout is
                            // taken from the options.
                            _systemTransactionScope = new TransactionScope(transactionScopeOption, new TransactionOptions { IsolationLevel = _scopeTransactionOptions.IsolationLevel, Timeout = _entityTransactionScopeOptions.SystemTransactionScopeTimeout.Value });
                        }
                        else
                        {
                            _systemTransactionScope = new TransactionScope(transactionScopeOption, _scopeTransactionOptions);
                        }
                    }
                    else
                    {
                        _systemTransactionScope = new TransactionScope(transactionScopeOption, _scopeTransactionOptions);
                    }

                    // The new TransactionScope should have set an ambient transaction. Without
                    // one, the subscription and the journal registration below cannot proceed.
                    if (Transaction.Current == null)
                    {
                        throw new InvalidOperationException(ExceptionResources.NoSystemTransaction);
                    }

                    // trace transactioninfo
                    if (_log.IsDebugEnabled)
                    {
                        System.Transactions.TransactionInformation transactionInformation = Transaction.Current.TransactionInformation;

                        if (transactionInformation != null)
                        {
                            _log.Debug(CultureInfo.InvariantCulture, "Created System.TransactionScope: CreationTime: {0}; Status: {1}; LocalIdentifier: {2}; DistributedIdentifier: {3}; Type: {4}",
                                transactionInformation.CreationTime, transactionInformation.Status, transactionInformation.LocalIdentifier, transactionInformation.DistributedIdentifier, Transaction.Current.GetType().FullName);

                        }
                    }
                    // The event exists before the handler is subscribed, so no completion signal
                    // is lost.
                    _systemTransactionCompletedEvent = new AutoResetEvent(false);
                    Transaction.Current.TransactionCompleted += Current_TransactionCompleted;
                    // Records this scope's transaction for lookups such as
                    // GetCorrespondingTransaction in RegisterEnlistedConnection.
                    EntityTransactionScopeJournal.RegisterTransactionForEntityTransactionScope(this, Transaction.Current);
                }
            }
        }

        /// <summary>
        /// Gets the transaction scope option used to create the current transaction scope.
        /// </summary>
        public EntityTransactionScopeOptions EntityTransactionScopeOptions
        {
            get { return _entityTransactionScopeOptions; }
        }

        private void CheckAllowedTransactionOptions()
        {
            // Options are checked only when given. A nested Required scope must pass the same
            // options object as the root, compared by reference. With root options X, a new object
            // with identical values still throws, and so does any options object when the root had
            // none. RequiresNew scopes skip the check.
            if (_entityTransactionScopeOptions != null)
            {
                EntityTransactionScope rootScope = RootScope;

                if (rootScope != null && _entityTransactionScopeOption != EntityTransactionScopeOption.RequiresNew)
                {
                    if (rootScope._entityTransactionScopeOptions == null || !ReferenceEquals(_entityTransactionScopeOptions, rootScope._entityTransactionScopeOptions))
                    {
                        throw new EntityTransactionException("The transactionscope options are not the same as in the root scope!");
                    }
                }
            }
        }

        /// <summary>
        /// Rules: DoNotSaveAnymore is never accepted. SaveOnParentsDispose is rejected for a root.
        /// A nested SaveOnDispose is rejected when the parent's mode is SaveOnParentsDispose.
        /// </summary>
        private static void CheckAllowedCompleteMode(bool isRootScope, EntityTransactionScope parentScope, CompleteMode completeMode)
        {
            // parentScope is the Current at construction time, and reading its EntityTransaction
            // throws if that parent is already disposed. An undefined enum value throws
            // ArgumentOutOfRangeException.
            switch (completeMode)
            {
                case CompleteMode.DoNotSaveAnymore:
                    throw new EntityTransactionException("CompleteMode.DoNotSaveAnymore not allowed here! Can only be defined by EntityTransaction.");
                case CompleteMode.SaveOnDispose:
                    if (!isRootScope && parentScope != null && parentScope.EntityTransaction.CompleteMode == CompleteMode.SaveOnParentsDispose)
                    {
                        throw new EntityTransactionException("CompleteMode.SaveOnDispose not allowed here! The parent EntityTransactionScope defines CompleteMode.SaveOnParentsDispose which comes to inconsitent states of the database and the corresponding entities.");
                    }
                    break;
                case CompleteMode.SaveOnParentsDispose:
                    if (isRootScope)
                    {
                        throw new EntityTransactionException("CompleteMode.SaveOnParentsDispose not allowed here! This is the root EntityTransactionScope, which must define CompleteMode.SaveOnDispose.");
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException("completeMode");
            }
        }

        private void CompleteSystemTransaction()
        {
            if (_systemTransactionScope != null)
            {
                // Without Complete, disposing the TransactionScope later rolls back the system
                // transaction.
                if (_complete)
                {
                    if (_log.IsDebugEnabled)
                    {
                        _log.Debug("Completing System.TransactionScope; InstanceId = '{0}'; ManagedThreadId = '{1}';", _instanceId.Value, Thread.CurrentThread.ManagedThreadId);
                    }
                    _systemTransactionScope.Complete();
                }
                else _log.Debug("NOT Completing System.TransactionScope; complete = '{0}'", _complete);
            }
            else _log.Debug("No System.TransactionScope");
        }

        private void CompleteEntityTransaction()
        {
            if (_entityTransaction != null)
            {
                // A failed commit rolls the entity transaction back and rethrows. The rethrow
                // skips CompleteSystemTransaction in Dispose.
                if (_complete)
                {
                    try
                    {
                        if (_log.IsDebugEnabled)
                        {
                            _log.Debug("Committing EntityTransaction; InstanceId = '{0}'; ManagedThreadId = '{1}';", _instanceId.Value, Thread.CurrentThread.ManagedThreadId);
                        }
                        _entityTransaction.Commit();
                    }
                    catch
                    {
                        if (_log.IsDebugEnabled)
                        {
                            _log.Debug("Rollback EntityTransaction due to commit failure; InstanceId = '{0}'; ManagedThreadId = '{1}';", _instanceId.Value, Thread.CurrentThread.ManagedThreadId);
                        }
                        _entityTransaction.Rollback();
                        throw;
                    }
                }
                else
                {
                    if (_log.IsDebugEnabled)
                    {
                        _log.Debug("Rollback EntityTransaction; InstanceId = '{0}'; ManagedThreadId = '{1}';", _instanceId.Value, Thread.CurrentThread.ManagedThreadId);
                    }
                    _entityTransaction.Rollback();
                }
            }
            else _log.Debug("CompleteEntityTransaction - No transaction");
        }

        private static void EnlistDatabaseProviders(IEntityContext entityContext)
        {
            Transaction currentTransaction = Transaction.Current;

            // Does nothing without an ambient transaction. Otherwise only providers with at least
            // one open connection are enlisted.
            if (currentTransaction != null)
            {
                foreach (string providerName in entityContext.ProviderNames)
                {
                    IDatabaseProvider databaseProvider = entityContext.GetProviderInstance(providerName);

                    if (databaseProvider.ConnectionOpenCount > 0)
                    {
                        databaseProvider.EnlistTransaction(currentTransaction);
                    }
                }
            }
        }

        private static IEntityContext GetClonedContext(IEntityContext entityContext)
        {
            // Clones the context by name through the kernel's IContextManager. Then, for each
            // provider name of the original, it sets on the new context the result of Clone() on
            // the original provider instance.
            IEntityContext newEntityContext = PersistenceKernel.Instance.GetService<IContextManager>().CloneContext(entityContext.Name);

            foreach (string providerName in entityContext.ProviderNames)
            {
                IDatabaseProvider clone = entityContext.GetProviderInstance(providerName).Clone();
                newEntityContext.SetProviderInstance(clone);
            }

            return newEntityContext;
        }
    }
}
