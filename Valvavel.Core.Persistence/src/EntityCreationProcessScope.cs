using System;
using Valvavel.Core.Common;

namespace Valvavel.Core.Persistence
{
    /// <summary>
    /// Open while the mappers create entities; entity constructors and property writes check it,
    /// so values loaded from the database are not recorded as changes.
    /// </summary>
    public sealed class EntityCreationProcessScope : IDisposable
    {
        private readonly Scope<EntityCreationProcessScope> _scope;

        public EntityCreationProcessScope()
        {
            _scope = new Scope<EntityCreationProcessScope>(this, false);
        }

        public static EntityCreationProcessScope Current
        {
            get { return Scope<EntityCreationProcessScope>.Current; }
        }

        public void Dispose()
        {
            _scope.Dispose();
        }
    }
}
