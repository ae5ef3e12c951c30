using System;
using System.Diagnostics;
using System.Transactions;
using VALVAVEL.Core.Diagnostics.LoggingV4;
using Valvavel.Core.Persistence.Configuration;
using VALVAVEL.Core.Persistence.v3._0.Resources;
using Valvavel.Core.Persistence.Runtime;
using Valvavel.Core.Common.Diagnostics;

namespace Valvavel.Core.Persistence
{
    /// <summary> 
    /// This is a simple reimplementation of something similar to a
    /// TransactionScope, the idea stolen from the MSDN implementation
    /// of a transaction scope. Please note that we only stack the scopes,
    /// we don't verify integrity and don't abort the outer (exterior) scopes. So the stacking
    /// remains mostly a cosmetical issue.
    /// </summary>
    [DebuggerDisplay("Id = {_instanceId.Value}; IEntityContext = {Current}; HasParent = {_parent != null}; IsOwnerOfEntityContext = {_scopeIsOwnerOfEntityContext}; IsDisposed = {_disposed};")]
    public class EntityContextScope : IDisposable
    {
        /// <summary>
        /// When true, ending the scope disposes the context. When false, the context outlives the
        /// scope.
        /// </summary>
        private readonly bool _scopeIsOwnerOfEntityContext;
        private bool _disposed;
        private IEntityContext _entityContext;
        private readonly EntityContextScope _parent;

        /// <summary>
        /// Each thread has its own stack of scopes. A scope must be disposed on the thread that
        /// created it, or the head check in Dispose fails.
        /// </summary>
        [ThreadStatic]
        private static EntityContextScope _head;

        private static readonly Logger _log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Contexts resolved by the manager are shared, so these constructors never make the scope
        /// their owner.
        /// </summary>
        public EntityContextScope()
            : this(PersistenceKernel.Instance.GetService<IContextManager>().Default)
        {
        }

        public EntityContextScope(string contextName)
            : this(PersistenceKernel.Instance.GetService<IContextManager>().GetContext(contextName))
        {
        }

        /// <summary>
        /// Constructor.
        /// By default the context will not be cleared nor disposed by this entity context scope
        /// </summary>
        public EntityContextScope(IEntityContext entityContext)
            : this(entityContext, false)
        {
        }

        private readonly RuntimeId<EntityContextScope> _instanceId = new RuntimeId<EntityContextScope>();

        /// <summary>
        /// Constructor.
        /// Use the scopeIsOwnerOfEntityContext flag to determine if the context should be cleared and disposed once this scope
        /// is disposed.
        /// </summary>
        /// <param name="scopeIsOwnerOfEntityContext"> Setting this to true will result in an automatic clear and dispose of the context
        /// after this scope leaves the "Using()" boundaries </param>      
        public EntityContextScope(IEntityContext entityContext, bool scopeIsOwnerOfEntityContext)
        {
            // Checked before the scope is pushed, so a failed construction leaves the thread's
            // stack unchanged.
            if (entityContext == null)
            {
                _log.Error("Argument Exception in EntityContextScope");
                throw new ArgumentNullException("entityContext");
            }

            _scopeIsOwnerOfEntityContext = scopeIsOwnerOfEntityContext;
            _entityContext = entityContext;

            // Stack the scope
            _parent = _head;
            _head = this;

            // The stack trace is argument {3} but appears last in the text. {4} is this scope,
            // which is now the head.
            _log.Debug("EntityContextScope created: {0} {1} {2} head={4} parent={5}\r\n{3}",
                _instanceId, _entityContext.Name, _entityContext.Id,
                new StackTrace(true), _head == null ? "null" : _head._instanceId.ToString(), _parent == null ? "null" : _parent._instanceId.ToString());
        }

        /// <summary>
        /// Unlike Current, this throws when the thread has no open scope instead of returning null.
        /// </summary>
        internal static IEntityContext SafeCurrent
        {
            get
            {
                if (_head == null)
                {
                    throw new InvalidEntityContextException(ExceptionResources.NoEntityContext);
                }

                return _head._entityContext;
            }
        }

        public static IEntityContext Current
        {
            get
            {
                // A stack trace is built on every read, whether or not debug output is written.
                _log.Debug("IEntityContext Current '{1}'\r\n{0}", new StackTrace(true), _head == null ? null : _head._entityContext.Id.ToString());
                if (_head != null)
                    return _head._entityContext;
                return null;
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Implements IDisposable.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                _log.Debug("IEntityContext dispose {0}", new StackTrace());

                if (disposing)
                {
                    // Scopes must end innermost first. On this exception the scope stays
                    // undisposed, so its finalizer later reports it as forgotten.
                    if (this != _head)
                        throw new InvalidOperationException(ExceptionResources.DisposedOutOfOrder);

                    // Pop scope
                    _head = _parent;

                    // The outermost scope of this thread has just ended, and Current now returns
                    // null.
                    if (_head == null)
                    {
                        _log.Warn("IEntityContext Entity Context is null! Instance:{0}\r\n{1}", _instanceId, new StackTrace());
                    }

                    // The null check matters because the reference is cleared below once disposal
                    // has run.
                    if (_scopeIsOwnerOfEntityContext && _entityContext != null)
                    {
                        _entityContext.Dispose();
                    }

                    _entityContext = null;
                }
                else
                {
                    // The finalizer thread has its own thread-static head, so the stack cannot be
                    // popped here. The missed dispose is only reported.
                    DisposeDiagnostic.ReportForgottenDispose(this, _instanceId, DisposeDiagnostic.ReportType.Default);
                }

                _disposed = true;
            }

        }

        ~EntityContextScope()
        {
            Dispose(false);
        }

        #endregion
    }
}
