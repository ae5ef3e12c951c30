using System;

namespace Valvavel.Core.Persistence.SqlQuery
{
    /// <summary>
    /// A table, an entity type or a sub query in a from clause. Two table terms of the same name
    /// and alias are equal, so a table named twice is joined once.
    /// </summary>
    public class FromTerm : IFromTerm
    {
        private FromTermType _type;
        private object _expression;
        private string _alias;

        private FromTerm()
        {
        }

        internal FromTermType Type
        {
            get { return _type; }
        }

        /// <summary>
        /// Table name, SQL text, sub query or entity type.
        /// </summary>
        internal object Expression
        {
            get { return _expression; }
        }

        public string Alias
        {
            get { return _alias; }
        }

        /// <summary>
        /// The entity type for an entity term, otherwise null.
        /// </summary>
        public Type EntityType
        {
            get { return _type == FromTermType.Entity ? (Type)_expression : null; }
        }

        /// <summary>
        /// The name other parts of the query use for this term: its alias or its table name.
        /// </summary>
        internal string RefName
        {
            get { return _alias ?? (_type == FromTermType.Table ? (string)_expression : null); }
        }

        public static FromTerm Table(string tableName)
        {
            return Table(tableName, null);
        }

        public static FromTerm Table(string tableName, string alias)
        {
            return new FromTerm { _type = FromTermType.Table, _expression = tableName, _alias = alias };
        }

        /// <summary>
        /// An entity type; the renderer replaces it with the entity's tables.
        /// </summary>
        public static FromTerm Table(Type entityType)
        {
            return new FromTerm { _type = FromTermType.Entity, _expression = entityType };
        }

        public static FromTerm SubQuery(string sql, string alias)
        {
            return new FromTerm { _type = FromTermType.SubQuery, _expression = sql, _alias = alias };
        }

        public static FromTerm SubQuery(ISelectQuery query, string alias)
        {
            return new FromTerm { _type = FromTermType.SubQueryObj, _expression = query, _alias = alias };
        }

        public override bool Equals(object obj)
        {
            var other = obj as FromTerm;
            return other != null && other._type == _type && Equals(other._expression, _expression) && other._alias == _alias;
        }

        public override int GetHashCode()
        {
            return (_expression != null ? _expression.GetHashCode() : 0) ^ (_alias != null ? _alias.GetHashCode() : 0);
        }
    }
}
