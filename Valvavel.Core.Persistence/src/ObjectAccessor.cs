using System.Collections.Generic;
using System.Diagnostics;
using Valvavel.Core.Persistence.Configuration;
using VALVAVEL.Core.Persistence.v3._0.Resources;

namespace Valvavel.Core.Persistence
{
    /// <summary>
    /// Class wrapping up manager calls for the given object type.
    /// </summary>
    [DebuggerDisplay("IEntityContext = {_context};")]
    public abstract class ObjectAccessor<T>
    {
        /// <summary>
        /// Stays null when the constructor receives null. Null means the current EntityContextScope
        /// is used later.
        /// </summary>
        private readonly IEntityContext _context;

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        protected ObjectAccessor(IEntityContext context)
        {
            // A null context is accepted only while a scope is active. The scope is not captured
            // here; it is looked up again each time it is needed.
            if (context == null)
            {
                // Failing at construction surfaces the missing context before any query runs.
                if (EntityContextScope.Current == null)
                    throw new InvalidEntityContextException(ExceptionResources.NoEntityContext);
            }
            else
            {
                // An explicit context always takes precedence over the ambient scope.
                _context = context;
            }
        }

        /// <summary>
        /// IEntityContext to use.  If null, EntityContextScope.Current is used.
        /// </summary>
        public IEntityContext Context
        {
            // May be null; see the constructor.
            get { return _context; }
        }

        /// <summary>
        /// Method used to create default collection.
        /// </summary>
        /// <returns>New ICollection of type T.</returns>
        protected static IList<T> CreateDefaultCollection()
        {
            // Every load helper starts from a new, empty List<T>.
            return new List<T>();
        }

        /// <summary>
        /// Method used to create default collection.
        /// </summary>
        /// <param name="capacity"></param>
        /// <returns>New ICollection of type T.</returns>
        protected static IList<T> CreateDefaultCollection(int capacity)
        {
            // Capacity only presizes the list. A negative value makes List<T> throw
            // ArgumentOutOfRangeException.
            return new List<T>(capacity);
        }

    }
}
