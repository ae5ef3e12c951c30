/*
 * Runs commands and stored procedures for an action type. Every access to Manager resolves an
 * action manager from the kernel's factory for this accessor's context, and each Execute call is
 * passed on to that manager.
 */
using Valvavel.Core.Persistence.Runtime;

namespace Valvavel.Core.Persistence
{
    public class ActionAccessor<T> : ObjectAccessor<T> where T : class, IAction
    {
        /// <summary>
        /// Passes a null context to the base accessor.
        /// </summary>
        public ActionAccessor(): base(null)
        {
        }

        internal ActionAccessor(IEntityContext context) : base(context)
        {
        }

        public int Execute(ICommandInfo commandInfo, ISqlParameterCollection parameters)
        {
            return Manager.Execute(commandInfo, parameters);
        }

        public void Execute(IStoredProcedureInfo storedProcedureInfo, ISqlParameterCollection parameters)
        {
            Manager.Execute(storedProcedureInfo, parameters);
        }

        public IActionManager<T> Manager
        {
            // No manager is cached here; each call goes back to the factory with the current
            // Context.
            get { return PersistenceKernel.Instance.GetService<IActionManagerFactory>().GetManager<T>(Context); }
        }
    }
}
