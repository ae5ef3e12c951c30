/*
 * Adds nothing to ActionAccessor<T> except a public constructor taking a context, whereas the
 * base's matching constructor is internal.
 */
using System;

namespace Valvavel.Core.Persistence
{
    [Obsolete("Use ActionAccessor<T> instead.")]
    public class ActionFacade<T> : ActionAccessor<T> where T : class, IAction
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ActionFacade()
            : base(null)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ActionFacade(IEntityContext context)
            : base(context)
        {
        }
    }
}
