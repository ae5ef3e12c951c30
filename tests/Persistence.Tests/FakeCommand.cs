using System.Data;
using System.Data.Common;

namespace Persistence.Tests
{
    /// <summary>
    /// A command that only collects parameters, for rendering tests without a server.
    /// </summary>
    internal sealed class FakeCommand : DbCommand
    {
        private readonly FakeParameterCollection _parameters = new FakeParameterCollection();

        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get; set; }
        protected override DbParameterCollection DbParameterCollection { get { return _parameters; } }
        protected override DbTransaction DbTransaction { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override void Cancel() { }
        public override int ExecuteNonQuery() { return 0; }
        public override object ExecuteScalar() { return null; }
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() { return new FakeParameter(); }
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { return null; }

        private sealed class FakeParameter : DbParameter
        {
            public override DbType DbType { get; set; }
            public override ParameterDirection Direction { get; set; }
            public override bool IsNullable { get; set; }
            public override string ParameterName { get; set; }
            public override int Size { get; set; }
            public override string SourceColumn { get; set; }
            public override bool SourceColumnNullMapping { get; set; }
            public override object Value { get; set; }
            public override void ResetDbType() { }
        }

        private sealed class FakeParameterCollection : DbParameterCollection
        {
            private readonly System.Collections.ArrayList _items = new System.Collections.ArrayList();
            public override int Count { get { return _items.Count; } }
            public override object SyncRoot { get { return _items; } }
            public override int Add(object value) { return _items.Add(value); }
            public override void AddRange(System.Array values) { _items.AddRange(values); }
            public override void Clear() { _items.Clear(); }
            public override bool Contains(object value) { return _items.Contains(value); }
            public override bool Contains(string value) { return IndexOf(value) >= 0; }
            public override void CopyTo(System.Array array, int index) { _items.CopyTo(array, index); }
            public override System.Collections.IEnumerator GetEnumerator() { return _items.GetEnumerator(); }
            public override int IndexOf(object value) { return _items.IndexOf(value); }
            public override int IndexOf(string parameterName)
            {
                for (int i = 0; i < _items.Count; i++) if (((DbParameter)_items[i]).ParameterName == parameterName) return i;
                return -1;
            }
            public override void Insert(int index, object value) { _items.Insert(index, value); }
            public override void Remove(object value) { _items.Remove(value); }
            public override void RemoveAt(int index) { _items.RemoveAt(index); }
            public override void RemoveAt(string parameterName) { _items.RemoveAt(IndexOf(parameterName)); }
            protected override DbParameter GetParameter(int index) { return (DbParameter)_items[index]; }
            protected override DbParameter GetParameter(string parameterName) { return (DbParameter)_items[IndexOf(parameterName)]; }
            protected override void SetParameter(int index, DbParameter value) { _items[index] = value; }
            protected override void SetParameter(string parameterName, DbParameter value) { _items[IndexOf(parameterName)] = value; }
        }
    }
}
