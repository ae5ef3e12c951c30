/*
 * A node in a tree of WHERE conditions, holding its own terms, nested sub-clauses and the
 * relationship between them. IsEmpty searches the whole tree. Clone builds new term and clause
 * lists at every level, but the term objects themselves are shared between the original and the
 * copy.
 */
using System;

namespace Valvavel.Core.Persistence.SqlQuery
{
    public class WhereClause : ICloneable, IWhereClause
    {
        private WhereClauseRelationship _relationship;
        private WhereTermCollection _whereTerms = new WhereTermCollection();
        private WhereClauseCollection _clauses = new WhereClauseCollection();

        internal WhereClause()
        {
        }

        public WhereClause(WhereClauseRelationship relationship)
        {
            _relationship = relationship;
        }

        public WhereClauseRelationship Relationship
        {
            get { return _relationship; }
            set { _relationship = value; }
        }

        public IWhereTermCollection Terms
        {
            get { return _whereTerms; }
        }

        public IWhereClauseCollection SubClauses
        {
            get { return _clauses; }
        }

        public bool IsEmpty
        {
            get
            {
                // Any non-empty sub-clause makes the whole clause non-empty. For example, a clause
                // with no terms but one sub-clause holding one term is not empty.
                foreach (var wc in _clauses)
                {
                    if (!((WhereClause)wc).IsEmpty)
                    {
                        return false;
                    }
                }

                return (_whereTerms.Count == 0);
            }
        }

        public IWhereClause Clone()
        {
            var wc = new WhereClause();
            wc._relationship = _relationship;
            wc._whereTerms = new WhereTermCollection(_whereTerms);
            foreach (WhereClause c in _clauses)
            {
                wc._clauses.Add(c.Clone());
            }

            return wc;
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
