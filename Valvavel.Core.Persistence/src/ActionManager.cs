/*
 * Executes commands and stored procedures for actions by passing them to its action mapper, after
 * checking that the manager has not been disposed; transactions and provider lookup are inherited
 * from DatabaseManager.
 */
using System;
using Valvavel.Core.Persistence.Runtime;

namespace Valvavel.Core.Persistence
{
    public class ActionManager<T> : DatabaseManager<T, IActionMapper>, IActionManager<T> where T : class, IAction
    {
        /// <summary>
        /// Kept apart from the base class's own disposed flag, which is private and cannot be read
        /// here.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Constructor
        /// </summary>
        public ActionManager(IActionMapper mapper) : base(mapper)
        {
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Set after the base has disposed, so from then on both Execute overloads throw
            // ObjectDisposedException.
            _disposed = true;
        }

        private void CheckIfObjectIsDisposed()
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().ToString());
        }

        public int Execute(ICommandInfo commandInfo, ISqlParameterCollection parameters)
        {
            CheckIfObjectIsDisposed();
            return Mapper.Execute(commandInfo, parameters);
        }

        public void Execute(IStoredProcedureInfo storedProcedureInfo, ISqlParameterCollection parameters)
        {
            CheckIfObjectIsDisposed();
            Mapper.Execute(storedProcedureInfo, parameters);
        }
    }
}
