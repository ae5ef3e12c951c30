/*
 * Generic form of SelectQuery that passes typeof(T) to the base constructor.
 */
namespace Valvavel.Core.Persistence.SqlQuery
{
    public class SelectQuery<T> : SelectQuery where T : class, IEntity
    {
        public SelectQuery()
            : base(typeof (T))
        {
        }
    }
}
