/*
 * Holds a select query as separate, changeable parts: columns, a from clause with its base table
 * and joins, the where clause kept by the base class, a having clause, group-by and order-by
 * terms, and the distinct, rollup, cube and table-space settings. Validate must pass before the
 * query is used, and it checks the base table before the columns. The two protected overrides give
 * the base class's parameter gathering the parameters found in join conditions and in the having
 * clause. Clone copies the containers so that the copy can be changed on its own.
 */
using System;
using System.Collections.Generic;
using VALVAVEL.Core.Persistence.v3._0.Resources;

namespace Valvavel.Core.Persistence.SqlQuery
{
    /// <summary>
    /// Represents a sql select query: columns, from clause with joins, where, group by, having
    /// and order by, plus the paging values of the base.
    /// </summary>
    public class SelectQuery : SqlAbstractQuery, ISelectQuery
    {
        private SelectColumnCollection _columns = new SelectColumnCollection();
        private FromClause _fromClause = new FromClause();
        private GroupByTermCollection _groupByTerms = new GroupByTermCollection();
        private OrderByTermCollection _orderByTerms = new OrderByTermCollection();
        /// <summary>
        /// Having terms are joined with AND unless the clause is told otherwise.
        /// </summary>
        private WhereClause _havingClause = new WhereClause(WhereClauseRelationship.And);
        private bool _distinct;
        private bool _groupByWithRollup;
        private bool _groupByWithCube;
        private string _tableSpace;

        public SelectQuery()
        {
        }

        /// <summary>
        /// A query over the tables of the given entity type.
        /// </summary>
        public SelectQuery(Type entityType)
        {
            // The base table is set from the entity type, so Validate's from-clause check passes
            // after this constructor; the parameterless one leaves it null.
            _fromClause.BaseTable = FromTerm.Table(entityType);
        }

        public ISelectColumnCollection Columns
        {
            get { return _columns; }
        }

        public IFromClause FromClause
        {
            get { return _fromClause; }
        }

        public IWhereClause WherePhrase
        {
            // The where clause is kept by the base class, so this exposes the same object that
            // Clone replaces.
            get { return WhereClause; }
        }

        public IWhereClause HavingPhrase
        {
            get { return _havingClause; }
        }

        public IGroupByTermCollection GroupByTerms
        {
            get { return _groupByTerms; }
        }

        public IOrderByTermCollection OrderByTerms
        {
            get { return _orderByTerms; }
        }

        public bool Distinct
        {
            get { return _distinct; }
            set { _distinct = value; }
        }

        public bool GroupByWithRollup
        {
            get { return _groupByWithRollup; }
            set { _groupByWithRollup = value; }
        }

        public bool GroupByWithCube
        {
            get { return _groupByWithCube; }
            set { _groupByWithCube = value; }
        }

        /// <summary>
        /// Optional prefix (database or owner) written before every table name.
        /// </summary>
        public string TableSpace
        {
            get { return _tableSpace; }
            set { _tableSpace = value; }
        }

        /// <summary>
        /// A select needs a from clause and at least one column.
        /// </summary>
        public override void Validate()
        {
            if (_fromClause.BaseTable == null)
            {
                throw new Exceptions.InvalidQueryException(ExceptionResources.SelectWithoutFromClause);
            }

            if (_columns.Count == 0)
            {
                throw new Exceptions.InvalidQueryException(ExceptionResources.SelectWithOutColumn);
            }
        }

        protected override void AddJoinTermParameterExpressions(IList<ISqlExpression> parameterList)
        {
            // Join conditions are visited in join order, so their parameters are collected in that
            // order; joins with null conditions add nothing.
            foreach (IJoin join in _fromClause.Joins)
            {
                if (join.Conditions != null)
                {
                    AddParameterFromWhereTermCollection(parameterList, join.Conditions);
                }
            }
        }

        protected override void AddHavingWhereTermParameterExpressions(IList<ISqlExpression> parameterList)
        {
            AddParameterFromWhereTermCollection(parameterList, _havingClause);
        }

        /// <summary>
        /// Copies the query; the lists are new, the terms in them are shared.
        /// </summary>
        public object Clone()
        {
            // MemberwiseClone copies every field, including the base class's fields, but the
            // collections and clauses would still be shared with the original. The lines below
            // replace them so that adding a column or term to the copy leaves the original
            // unchanged.
            var query = (SelectQuery)MemberwiseClone();
            query._columns = new SelectColumnCollection(_columns);
            query._fromClause = (FromClause)_fromClause.Clone();
            query._groupByTerms = new GroupByTermCollection(_groupByTerms);
            query._orderByTerms = new OrderByTermCollection(_orderByTerms);
            query._havingClause = (WhereClause)_havingClause.Clone();
            // The where clause is cloned too; without this line, conditions added to the copy
            // would also show up in the original.
            query.WhereClause = (WhereClause)WhereClause.Clone();
            return query;
        }
    }
}
