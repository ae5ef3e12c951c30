/*
 * A serializable List of IJoin. FromClause appends joins to it, and its Clone copies it through
 * the second constructor.
 */
using System;
using System.Collections.Generic;

namespace Valvavel.Core.Persistence.SqlQuery
{
    [Serializable]
    internal class JoinCollection : List<IJoin>, IJoinCollection
    {
        internal JoinCollection()
        {
        }
        internal JoinCollection(IEnumerable<IJoin> collection) : base(collection)
        {
        }
    }
}
