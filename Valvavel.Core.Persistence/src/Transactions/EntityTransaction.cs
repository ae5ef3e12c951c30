/*
 * Coordinates a local two-phase commit over participants added with EnlistVolatile, and can join
 * the ambient System.Transactions transaction as a volatile participant so that its Prepare,
 * Commit and Rollback drive the same steps. The constructor makes each instance the current one
 * for its thread, and instances chain through their parent. Only a root may enlist or register
 * connections. Commit runs Prepare on every participant, whose callbacks on a PreparingEnlistment
 * record its state in _enlisted, then commits or rolls back. Both paths end in CleanUp, which
 * disposes the registered DatabaseConnectionScopes. An Immediate-mode rollback marks this instance
 * and its non-root ancestors, so their later commit throws.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Transactions;
using VALVAVEL.Core.Diagnostics.LoggingV4;
using Valvavel.Core.Common.Diagnostics;
using Valvavel.Core.Persistence.Runtime;
using VALVAVEL.Core.Persistence.v3._0.Resources;

namespace Valvavel.Core.Persistence.Transactions
{
    [DebuggerDisplay("Id = {_id.Value}; IsRoot = {_isRoot}; HasParent = {(_parentEntityTransaction != null)}; IsEnlisted = {IsEnlistedInSystemTransaction}; Completed = {_completed}")]
    internal class EntityTransaction : System.Transactions.IEnlistmentNotification, ICompletable
    {
        /// <summary>
        /// Thread-static, so each thread tracks its own current transaction. It has no initializer
        /// because such an initializer would run only on the first thread; CurrentHelper creates it
        /// lazily instead.
        /// </summary>
        [ThreadStatic]
        private static CurrentHelper<EntityTransaction> _current;

        private static readonly Logger _log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Maps each participant to the state its last callback reported. New entries start as
        /// ForceRollback and keep it if the participant never calls back.
        /// </summary>
        private readonly Dictionary<IEnlistmentNotification, EnlistmentState> _enlisted = new Dictionary<IEnlistmentNotification, EnlistmentState>();

        private readonly RuntimeId<EntityTransaction> _id = new RuntimeId<EntityTransaction>();

        private readonly bool _isRoot;

        /// <summary>
        /// One DatabaseConnectionScope per provider, filled only on a root by
        /// RegisterEnlistedConnection and disposed and emptied by CleanUp.
        /// </summary>
        private readonly Dictionary<IDatabaseProvider, DatabaseConnectionScope> _databaseConnectionScopes = new Dictionary<IDatabaseProvider, DatabaseConnectionScope>();

        /// <summary>
        /// Set by CleanUp, so it becomes true once a commit or rollback has finished, even if
        /// disposing a scope threw.
        /// </summary>
        private bool _completed;

        private readonly CompleteMode _completeMode;

        private readonly EntityTransaction _parentEntityTransaction;

        /// <summary>
        /// Non-null once EnlistInSystemTransaction has enlisted this instance, which prevents a
        /// second enlistment.
        /// </summary>
        private Transaction _systemTransaction;

        /// <summary>
        /// Result of the prepare phase: set true when preparing starts and cleared by any
        /// participant's ForceRollback.
        /// </summary>
        private bool _committable;

        /// <summary>
        /// Makes the prepare phase run only once. When the system transaction calls Prepare and
        /// later Commit, the second PrepareEnlisted returns the stored _committable without calling
        /// participants again.
        /// </summary>
        private bool _prepared;

        /// <summary>
        /// Set by an Immediate-mode rollback on this instance or a descendant. While it is true,
        /// PrepareEnlisted and CommitEnlisted throw EntityTransactionAbortedException.
        /// </summary>
        private bool _childEntityTransactionRolledback;

        public EntityTransaction(CompleteMode completeMode, EntityTransaction parentEntityTransaction, bool isRoot = false)
        {
            _log.Debug("Creating new EntityTransaction; Id = '{0}'; IsRoot: '{1}';", RuntimeId.Value, isRoot);
            _completeMode = completeMode;
            _parentEntityTransaction = parentEntityTransaction;
            _isRoot = isRoot;

            CurrentHelper.Current = this;
        }

        public static EntityTransaction Current
        {
            get
            {
                return CurrentHelper.Current;
            }
        }

        private static CurrentHelper<EntityTransaction> CurrentHelper
        {
            get
            {
                if (_current == null)
                {
                    _current = new CurrentHelper<EntityTransaction>();
                }
                if (_log.IsDebugEnabled)
                {
                    var current = _current.Current;
                    // Logs -1 when the thread has no current transaction.
                    _log.Debug("Current EntityTransaction is InstanceId = '{0}';", current != null ? (long?)current.RuntimeId.Value : -1);
                }
                return _current;
            }
        }

        internal bool IsRoot
        {
            get
            {
                return _isRoot;
            }
        }

        public bool IsEnlistedInSystemTransaction
        {
            get
            {
                return _systemTransaction != null;
            }
        }

        public CompleteMode CompleteMode
        {
            get
            {
                // A root enlisted in a system transaction reports DoNotSaveAnymore whatever mode
                // it was built with; for example, a root built with Immediate reports
                // DoNotSaveAnymore after EnlistInSystemTransaction.
                // SetChildEntityTransactionRolledbackFlag reads the field, not this property.
                return (IsRoot && IsEnlistedInSystemTransaction) ? CompleteMode.DoNotSaveAnymore : _completeMode;
            }
        }

        internal bool ChildEntityTransactionRolledback
        {
            get
            {
                return _childEntityTransactionRolledback;
            }

            set
            {
                _childEntityTransactionRolledback = value;
            }
        }

        internal RuntimeId<EntityTransaction> RuntimeId
        {
            get
            {
                return _id;
            }
        }

        /// <summary>
        /// Walks up from Current and returns the first instance marked root. If none is marked it
        /// returns the topmost ancestor, and it returns null when the thread has no current
        /// transaction. For example, with C whose parent B is root and B's parent A, it returns B.
        /// A current instance without a parent is returned as is.
        /// </summary>
        internal static EntityTransaction RootTransaction
        {
            get
            {
                var et = Current;
                while (et != null && et._parentEntityTransaction != null)
                {
                    if (et.IsRoot)
                    {
                        return et;
                    }
                    et = et._parentEntityTransaction;
                }
                return et;
            }
        }

        public bool Completed
        {
            get
            {
                return _completed;
            }
        }

        /// <summary>
        /// Enlists only once and only while an ambient Transaction.Current exists. The system
        /// transaction then calls back into Prepare, Commit, Rollback and InDoubt below.
        /// </summary>
        public void EnlistInSystemTransaction()
        {
            if (NeedsEnlistmentInSystemTransaction())
            {
                _systemTransaction = Transaction.Current;
                _systemTransaction.EnlistVolatile(this, System.Transactions.EnlistmentOptions.None);
            }
        }

        /// <summary>
        /// Only EnlistmentOptions.None is accepted, and a participant may be added only once. Its
        /// state starts as ForceRollback until its Prepare callback changes it.
        /// </summary>
        public void EnlistVolatile(IEnlistmentNotification enlistmentNotification, EnlistmentOptions enlistmentOptions)
        {
            if (enlistmentOptions != EnlistmentOptions.None)
            {
                throw new ArgumentException("enlistmentOptions only support 'None'");
            }
            if (_enlisted.ContainsKey(enlistmentNotification))
            {
                throw new ArgumentException("Already enlisted");
            }
            _enlisted.Add(enlistmentNotification, EnlistmentState.ForceRollback);
        }

        public void Rollback()
        {
            _log.Debug("Rolling back; InstanceId = '{0}'; ManagedThreadId = '{1}'; ", RuntimeId.Value, Thread.CurrentThread.ManagedThreadId);
            RollbackEnlisted();
            _log.Debug("Rolling back done");
        }

        /// <summary>
        /// Participants are committed only if none cleared the prepare result; otherwise all are
        /// rolled back.
        /// </summary>
        public void Commit()
        {
            _log.Debug("Committing; InstanceId = '{0}'; ManagedThreadId = '{1}'; ", RuntimeId.Value, Thread.CurrentThread.ManagedThreadId);
            if (PrepareEnlisted())
            {
                CommitEnlisted();
            }
            else
            {
                RollbackEnlisted();
            }
            _log.Debug("Committing done");
        }

        /// <summary>
        /// Second phase from the system transaction. Prepare has normally run PrepareEnlisted
        /// already, so the stored result decides. Done is reported only if Commit returns without
        /// throwing.
        /// </summary>
        public void Commit(System.Transactions.Enlistment enlistment)
        {
            if (enlistment == null)
            {
                throw new ArgumentNullException("enlistment");
            }
            if (_log.IsDebugEnabled)
            {
                _log.Debug("Called by system transaction; InstanceId = '{0}'; ManagedThreadId = '{1}'; ", RuntimeId.Value, Thread.CurrentThread.ManagedThreadId);
            }
            Commit();
            _log.Debug("Called by system transaction done;");
            enlistment.Done();
        }

        /// <summary>
        /// Only acknowledges the outcome: participants are not notified and CleanUp is not run.
        /// </summary>
        public void InDoubt(System.Transactions.Enlistment enlistment)
        {
            if (enlistment == null)
            {
                throw new ArgumentNullException("enlistment");
            }
            if (_log.IsDebugEnabled)
            {
                _log.Debug("Called by system transaction; InstanceId = '{0}'; ManagedThreadId = '{1}'; ", RuntimeId.Value, Thread.CurrentThread.ManagedThreadId);
            }
            enlistment.Done();
        }

        public void Prepare(System.Transactions.PreparingEnlistment preparingEnlistment)
        {
            if (preparingEnlistment == null)
            {
                throw new ArgumentNullException("preparingEnlistment");
            }
            if (_log.IsDebugEnabled)
            {
                _log.Debug("Called by system transaction; InstanceId = '{0}'; ManagedThreadId = '{1}'; ", RuntimeId.Value, Thread.CurrentThread.ManagedThreadId);
            }
            if (PrepareEnlisted())
            {
                preparingEnlistment.Prepared();
            }
            else
            {
                try
                {
                    // The system transaction sends no rollback to a participant that forced it,
                    // so the local participants are rolled back here.
                    Rollback();
                }
                finally
                {
                    // Placed in finally so the system transaction learns of the forced rollback
                    // even if the local Rollback throws.
                    preparingEnlistment.ForceRollback();
                }
            }
            _log.Debug("Called by system transaction done");
        }

        /// <summary>
        /// Rolls back local participants and then reports Done; if Rollback throws, Done is not
        /// reported.
        /// </summary>
        public void Rollback(System.Transactions.Enlistment enlistment)
        {
            if (enlistment == null)
            {
                throw new ArgumentNullException("enlistment");
            }
            if (_log.IsDebugEnabled)
            {
                _log.Debug("Called by system transaction; InstanceId = '{0}'; ManagedThreadId = '{1}'; ", RuntimeId.Value, Thread.CurrentThread.ManagedThreadId);
            }
            Rollback();
            enlistment.Done();
        }

        /// <summary>
        /// The order matters. A missing ambient transaction or an existing enlistment returns false
        /// before the root check, so a non-root throws only when it would actually enlist.
        /// </summary>
        private bool NeedsEnlistmentInSystemTransaction()
        {
            if (Transaction.Current == null)
            {
                return false;
            }

            if (IsEnlistedInSystemTransaction)
            {
                return false;
            }

            if (!_isRoot)
            {
                throw new InvalidOperationException(ExceptionResources.CanEnlistOnlyRootEntityTransactions);
            }
            return true;
        }

        /// <summary>
        /// All three callbacks key by the shared enlistment's EnlistmentNotification, which the
        /// loops reassign for each participant. A participant must therefore call back during its
        /// own Prepare, Commit or Rollback call.
        /// </summary>
        private void DoneEnlisted(Enlistment enlistment)
        {
            _enlisted[enlistment.EnlistmentNotification] = EnlistmentState.Done;
        }

        private void PreparedEnlisted(Enlistment enlistment)
        {
            _enlisted[enlistment.EnlistmentNotification] = EnlistmentState.Prepared;
        }

        /// <summary>
        /// Clearing _committable here makes PrepareEnlisted return false, so Commit rolls back
        /// instead.
        /// </summary>
        private void ForcedRollbackEnlisted(Enlistment enlistment)
        {
            _committable = false;
            _enlisted[enlistment.EnlistmentNotification] = EnlistmentState.ForceRollback;
        }

        private bool PrepareEnlisted()
        {
            // Checked before the _prepared test, so a flagged chain throws even if preparing
            // already happened.
            CheckChildEntityTransactionRolledbackFlag();

            if (!_prepared)
            {
                if (_log.IsDebugEnabled)
                {
                    _log.Debug("Preparing enlisted; InstanceId = '{0}'; ManagedThreadId = '{1}'; ", RuntimeId.Value, Thread.CurrentThread.ManagedThreadId);
                }
                _prepared = true;
                _committable = true;

                var preparingEnlistment = new PreparingEnlistment(DoneEnlisted, PreparedEnlisted, ForcedRollbackEnlisted);
                // Keys are copied first because the callbacks write into _enlisted while the loop
                // runs.
                var enlistments = new IEnlistmentNotification[_enlisted.Keys.Count];
                _enlisted.Keys.CopyTo(enlistments, 0);
                foreach (var enlistment in enlistments)
                {
                    preparingEnlistment.EnlistmentNotification = enlistment;
                    // A participant that makes no callback leaves its entry unchanged and does not
                    // clear _committable.
                    enlistment.Prepare(preparingEnlistment);
                }
            }
            return _committable;
        }

        private void CommitEnlisted()
        {
            _log.Trace("Committing enlisted");
            try
            {
                // Inside the try so CleanUp still runs when the flag check throws.
                CheckChildEntityTransactionRolledbackFlag();

                var enlistment = new Enlistment(DoneEnlisted);
                var enlistments = new IEnlistmentNotification[_enlisted.Keys.Count];
                _enlisted.Keys.CopyTo(enlistments, 0);
                foreach (var item in enlistments)
                {
                    enlistment.EnlistmentNotification = item;
                    // Participants that reported Done are skipped. All others, including those
                    // that never called back, receive Commit.
                    if (_enlisted[item] != EnlistmentState.Done)
                    {
                        item.Commit(enlistment);
                    }
                }
            }
            finally
            {
                CleanUp();
            }
        }

        private void RollbackEnlisted()
        {
            if (_log.IsDebugEnabled)
            {
                _log.Debug("Rolling back enlisted; InstanceId = '{0}'; ManagedThreadId = '{1}';", RuntimeId.Value, Thread.CurrentThread.ManagedThreadId);
            }
            try
            {
                var enlistment = new Enlistment(DoneEnlisted);
                var enlistments = new IEnlistmentNotification[_enlisted.Keys.Count];
                _enlisted.Keys.CopyTo(enlistments, 0);
                foreach (var item in enlistments)
                {
                    if (_enlisted[item] != EnlistmentState.Done)
                    {
                        enlistment.EnlistmentNotification = item;
                        item.Rollback(enlistment);
                    }
                }
            }
            finally
            {
                // The nested finally sets the rollback flag even if disposing a scope throws.
                try
                {
                    CleanUp();
                }
                finally
                {
                    SetChildEntityTransactionRolledbackFlag();
                }
            }
        }

        private void CheckChildEntityTransactionRolledbackFlag()
        {
            if (ChildEntityTransactionRolledback)
            {
                throw new EntityTransactionAbortedException(ExceptionResources.EntityTransactionAborted);
            }
        }

        /// <summary>
        /// Only Immediate mode sets flags, and the walk stops at the first root ancestor without
        /// flagging it. For example, with D whose parent is C whose parent B is root, a rollback of
        /// D flags D and C but not B; a rollback of a root flags only itself.
        /// </summary>
        private void SetChildEntityTransactionRolledbackFlag()
        {
            if (_completeMode == CompleteMode.Immediate)
            {
                ChildEntityTransactionRolledback = true;
                if (!_isRoot)
                {
                    var parenttrs = _parentEntityTransaction;
                    while (parenttrs != null && !parenttrs.IsRoot)
                    {
                        parenttrs.ChildEntityTransactionRolledback = true;
                        parenttrs = parenttrs._parentEntityTransaction;
                    }
                }
            }
        }

        /// <summary>
        /// Disposes the annexed <see cref="DatabaseConnectionScope"/>
        /// </summary>
        private void CleanUp()
        {
            // Set before disposing, so Completed is true even if a Dispose throws.
            _completed = true;
            try
            {
                if (_log.IsDebugEnabled)
                {
                    _log.Debug("Cleaning up '{0}' DatabaseConnectionScopes", _databaseConnectionScopes.Values.Count);
                }
                foreach (var databaseConnectionScope in _databaseConnectionScopes.Values)
                {
                    databaseConnectionScope.Dispose();
                }
                _log.Debug("Cleaning up done");
            }
            finally
            {
                // Cleared in finally so a failed Dispose does not leave scopes for a later CleanUp
                // to dispose again.
                _databaseConnectionScopes.Clear();
            }
        }

        /// <summary>
        /// Root only. A provider already registered keeps its existing scope, so repeated calls add
        /// nothing.
        /// </summary>
        internal void RegisterEnlistedConnection(IDatabaseProvider databaseProvider)
        {
            if (databaseProvider == null)
            {
                throw new ArgumentNullException("databaseProvider");
            }
            if (!_isRoot)
            {
                throw new InvalidOperationException(ExceptionResources.DatabaseProviderEnlistmentOnlyInRoot);
            }
            if (!_databaseConnectionScopes.ContainsKey(databaseProvider))
            {
                _databaseConnectionScopes.Add(databaseProvider, new DatabaseConnectionScope(databaseProvider));
            }
        }

        internal bool IsEnlistedConnectionRegistered(IDatabaseProvider databaseProvider)
        {
            if (databaseProvider == null)
            {
                throw new ArgumentNullException("databaseProvider");
            }
            return _databaseConnectionScopes.ContainsKey(databaseProvider);
        }

        /// <summary>
        /// The last state a participant reported through its callbacks.
        /// </summary>
        private enum EnlistmentState
        {
            Done,
            Prepared,
            ForceRollback,
        }
    }
}
