/*
 * Collects select queries for a UNION, each paired with a DistinctModifier; the one-argument Add
 * uses Distinct.
 */
namespace Valvavel.Core.Persistence.SqlQuery
{
    internal class SqlUnion : ISqlUnion
    {
        /// <summary>
        /// A capacity of five only presizes the list, and more items can still be added.
        /// </summary>
        private ISqlUnionItemCollection _items = new SqlUnionItemCollection(5);

        public SqlUnion()
        {
        }

        internal ISqlUnionItemCollection Items
        {
            get { return _items; }
        }

        public void Add(ISelectQuery query)
        {
            Add(query, DistinctModifier.Distinct);
        }

        public void Add(ISelectQuery query, DistinctModifier repeatingAction)
        {
            _items.Add(new SqlUnionItem(query, repeatingAction));
        }
    }
}
