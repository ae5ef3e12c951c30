/*
 * Immutable pairing of one select query with the DistinctModifier stored for it in a union. The
 * constructor sets both once, and they are exposed only through getters.
 */
namespace Valvavel.Core.Persistence.SqlQuery
{
    internal class SqlUnionItem : ISqlUnionItem
    {
        private ISelectQuery _selectQuery;
        private DistinctModifier _repeatingAction;

        public SqlUnionItem(ISelectQuery query, DistinctModifier repeatingAction)
        {
            _selectQuery = query;
            _repeatingAction = repeatingAction;
        }

        public ISelectQuery Query
        {
            get { return _selectQuery; }
        }

        public DistinctModifier RepeatingAction
        {
            get { return _repeatingAction; }
        }
    }
}
