/*
 * Shared base for query objects. It keeps the table name, the WHERE clause and the paging values,
 * and gathers the parameter expressions a query needs. Each read of SqlParameterExpressions builds
 * a new list by calling four hooks in a fixed order: update terms, WHERE terms, join terms, then
 * HAVING terms. Subclasses override the virtual hooks and Validate to add their own parts. The
 * base versions of those do nothing, and only the WHERE step is filled in here.
 */
using System.Collections.Generic;
using VALVAVEL.Core.Persistence.v3._0.Resources;

namespace Valvavel.Core.Persistence.SqlQuery
{
    public abstract class SqlAbstractQuery : ISqlAbstractQuery
    {
        private string _tableName;
        private WhereClause _whereClause = new WhereClause();
        private int _take = -1; //No row limit by default
        private int _skip = -1; //No row limit by default
        private int _top = -1; //No row limit by default

        protected SqlAbstractQuery()
        {
        }

        protected SqlAbstractQuery(string tableName)
        {
            _tableName = tableName;
        }

        public WhereClause WhereClause
        {
            get { return _whereClause; }
            set { _whereClause = value; }
        }

        public string TableName
        {
            get { return _tableName; }
            set { _tableName = value; }
        }

        public int Skip
        {
            get { return _skip; }
            set { _skip = value; }
        }

        public int Take
        {
            get { return _take; }
            set { _take = value; }
        }

        public int Top
        {
            get { return _top; }
            set { _top = value; }
        }

        public IList<ISqlExpression> SqlParameterExpressions
        {
            get
            {
                // A new list is built on every read, so changing it does not affect the query. The
                // order of the calls below sets the order of expressions in the result.
                IList<ISqlExpression> parameterList = new List<ISqlExpression>();
                
                AddUpdateTermParameterExpressions(parameterList);
                AddWhereTermParameterExpressions(parameterList);
                AddJoinTermParameterExpressions(parameterList);
                AddHavingWhereTermParameterExpressions(parameterList);

                return parameterList;
            }
        }

        /// <summary>
        /// Hook for subclasses to throw when the query is incomplete; the base version accepts any
        /// state.
        /// </summary>
        public virtual void Validate()
        {
        }

        protected virtual void AddUpdateTermParameterExpressions(IList<ISqlExpression> parameterList)
        {
        }

        protected virtual void AddJoinTermParameterExpressions(IList<ISqlExpression> parameterList)
        {
        }

        protected virtual void AddHavingWhereTermParameterExpressions(IList<ISqlExpression> parameterList)
        {
        }

        protected void AddWhereTermParameterExpressions(IList<ISqlExpression> parameterList)
        {
            AddParameterFromWhereTermCollection(parameterList, WhereClause);
        }

        /// <summary>
        /// Walks one clause recursively. For each parameter term it collects whichever of its up to
        /// three expressions are parameters, then descends into sub-clauses that are not empty.
        /// Expr1 must be non-null for a parameter term, while Expr2 and Expr3 may be null.
        /// </summary>
        protected static void AddParameterFromWhereTermCollection(IList<ISqlExpression> parameterList, IWhereClause whereClause)
        {
            // The explicit WhereTerm type in the foreach casts each item, so a term of any other
            // IWhereTerm type throws InvalidCastException.
            foreach (WhereTerm whereTerm in whereClause.Terms)
            {
                if (whereTerm.IsParameterTerm)
                {
                    if (whereTerm.Expr1.Type == SqlExpressionType.Parameter)
                    {
                        parameterList.Add(whereTerm.Expr1);
                    }

                    if (whereTerm.Expr2 != null && whereTerm.Expr2.Type == SqlExpressionType.Parameter)
                    {
                        parameterList.Add(whereTerm.Expr2);
                    }

                    if (whereTerm.Expr3 != null && whereTerm.Expr3.Type == SqlExpressionType.Parameter)
                    {
                        parameterList.Add(whereTerm.Expr3);
                    }
                }
            }

            // Terms of this clause come before those of its sub-clauses. For example, a clause
            // with parameter term A and a sub-clause with term B yields A, B. Empty sub-clauses
            // are skipped because they hold no terms at any depth.
            foreach (WhereClause clause in whereClause.SubClauses)
            {
                if (!clause.IsEmpty)
                {
                    AddParameterFromWhereTermCollection(parameterList, clause);
                }
            }
        }
    }
}
