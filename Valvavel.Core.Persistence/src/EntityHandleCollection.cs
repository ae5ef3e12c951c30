using System.Collections.Generic;
using System.Diagnostics;
using VALVAVEL.Core.Persistence.v3._0.Resources;

namespace Valvavel.Core.Persistence
{
    /// <summary>
    /// EntityHandleCollection
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [DebuggerDisplay("Count = {Count}, ValueType = {typeof(T)}")]
    public class EntityHandleCollection<T> : List<IEntityHandle<T>>, IEntityHandleCollection<T>
        where T : class, IEntity
    {
    }
}
