using System.Collections.Generic;
using System.Linq;

namespace Valvavel.Core.Persistence.Runtime
{
    internal static class ObjectManagerHelper
    {
        /// <summary>
        /// Removes the cached managers of one context from the cache and returns them.
        /// </summary>
        public static IEnumerable<IObjectManager> RemoveObjectManagers(IDictionary<string, IObjectManager> objectManagerCache, IEntityContext context)
        {
            // Callers that touch the cache must lock on the same dictionary.
            lock (objectManagerCache)
            {
                var removed = new List<IObjectManager>();
                // Iterates a snapshot, since removing from the dictionary while enumerating it
                // throws.
                foreach (KeyValuePair<string, IObjectManager> entry in objectManagerCache.ToList())
                {
                    // The contexts are compared by reference.
                    if (entry.Value.Context == context)
                    {
                        objectManagerCache.Remove(entry.Key);
                        removed.Add(entry.Value);
                    }
                }
                return removed;
            }
        }
    }
}
