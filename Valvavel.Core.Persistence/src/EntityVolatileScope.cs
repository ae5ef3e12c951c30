namespace Valvavel.Core.Persistence
{
    /// <summary>
    /// An EntityTransactionScope in which entities may be changed but not saved; a save inside it
    /// is refused.
    /// </summary>
    public class EntityVolatileScope : EntityTransactionScope
    {
        public EntityVolatileScope()
        {
        }

        public EntityVolatileScope(IEntityContext entityContext)
            : base(entityContext)
        {
        }
    }
}
