/*
 * One assignment in an UPDATE: a field name and the expression it receives, both fixed at
 * construction. UpdateQuery uses IsParameterTerm to decide which values to collect as parameters.
 */
namespace Valvavel.Core.Persistence.SqlQuery
{
    internal class UpdateTerm : IUpdateTerm
    {
        private readonly string _fieldName;
        private readonly SqlExpression _sqlExpression;

        public UpdateTerm(string fieldName, SqlExpression val)
        {
            _fieldName = fieldName;
            _sqlExpression = val;
        }

        public string FieldName
        {
            get { return _fieldName; }
        }

        public ISqlExpression Value
        {
            get { return _sqlExpression; }
        }

        public bool IsParameterTerm
        {
            get { return (_sqlExpression.Type == SqlExpressionType.Parameter); }
        }
    }
}
