// Stand-in for the Sybase SQL Anywhere ADO.NET client (Sap.Data.SQLAnywhere), which is not served
// and has no server here. It provides what SybaseDBProvider and SAParameterDisposer use: the
// factory registered under the invariant name "Sap.Data.SQLAnywhere", commands with their
// SAParameterCollection and parameters whose native value SetSADataItemValue releases. Opening a
// connection fails, because no SQL Anywhere server can be reached from here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Sap.Data.SQLAnywhere
{
    public sealed class SAFactory : DbProviderFactory
    {
        public static readonly SAFactory Instance = new SAFactory();

        public override DbConnection CreateConnection() { return new SAConnection(); }
        public override DbCommand CreateCommand() { return new SACommand(); }
        public override DbParameter CreateParameter() { return new SAParameter(); }
    }

    public sealed class SAException : DbException
    {
        public SAException(string message) : base(message) { }
    }

    public sealed class SAConnection : DbConnection
    {
        public override string ConnectionString { get; set; }
        public override string Database { get { return string.Empty; } }
        public override string DataSource { get { return string.Empty; } }
        public override string ServerVersion { get { return string.Empty; } }
        /// <summary>
        /// State is fixed at Closed here, whereas the SQL Anywhere client reports Open after a
        /// successful Open.
        /// </summary>
        public override ConnectionState State { get { return ConnectionState.Closed; } }
        public override void ChangeDatabase(string databaseName) { throw new NotSupportedException(); }
        public override void Close() { }

        public override void Open()
        {
            throw new SAException("No SQL Anywhere server can be reached from this machine (" + ConnectionString + ").");
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) { throw new InvalidOperationException("The connection is not open."); }
        protected override DbCommand CreateDbCommand() { return new SACommand { Connection = this }; }
    }

    public sealed class SACommand : DbCommand
    {
        private readonly SAParameterCollection _parameters = new SAParameterCollection();

        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get; set; }
        protected override DbParameterCollection DbParameterCollection { get { return _parameters; } }
        protected override DbTransaction DbTransaction { get; set; }
        public override void Cancel() { }
        public override void Prepare() { }
        public override int ExecuteNonQuery() { throw NotOpen(); }
        public override object ExecuteScalar() { throw NotOpen(); }
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { throw NotOpen(); }
        protected override DbParameter CreateDbParameter() { return new SAParameter(); }

        private static Exception NotOpen()
        {
            return new InvalidOperationException("The connection is not open.");
        }
    }

    public sealed class SAParameter : DbParameter
    {
        public override DbType DbType { get; set; }
        public override ParameterDirection Direction { get; set; }
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get; set; }
        public override void ResetDbType() { DbType = DbType.String; }

        /// <summary>
        /// Releases the value held for the client library; IntPtr.Zero clears it.
        /// </summary>
        private void SetSADataItemValue(IntPtr value)
        {
            if (value == IntPtr.Zero)
            {
                Value = null;
            }
        }
    }

    public sealed class SAParameterCollection : DbParameterCollection
    {
        private readonly List<SAParameter> _items = new List<SAParameter>();

        public override int Count { get { return _items.Count; } }
        public override object SyncRoot { get { return _items; } }
        public override int Add(object value) { _items.Add((SAParameter)value); return _items.Count - 1; }
        public override void AddRange(Array values) { foreach (object value in values) Add(value); }
        public override void Clear() { _items.Clear(); }
        public override bool Contains(object value) { return _items.Contains((SAParameter)value); }
        public override bool Contains(string value) { return IndexOf(value) >= 0; }
        public override void CopyTo(Array array, int index) { ((ICollection)_items).CopyTo(array, index); }
        public override IEnumerator GetEnumerator() { return _items.GetEnumerator(); }
        public override int IndexOf(object value) { return _items.IndexOf((SAParameter)value); }
        public override int IndexOf(string parameterName) { return _items.FindIndex(p => p.ParameterName == parameterName); }
        public override void Insert(int index, object value) { _items.Insert(index, (SAParameter)value); }
        public override void Remove(object value) { _items.Remove((SAParameter)value); }
        public override void RemoveAt(int index) { _items.RemoveAt(index); }
        public override void RemoveAt(string parameterName) { _items.RemoveAt(IndexOf(parameterName)); }
        protected override DbParameter GetParameter(int index) { return _items[index]; }
        protected override DbParameter GetParameter(string parameterName) { return _items[IndexOf(parameterName)]; }
        protected override void SetParameter(int index, DbParameter value) { _items[index] = (SAParameter)value; }
        protected override void SetParameter(string parameterName, DbParameter value) { _items[IndexOf(parameterName)] = (SAParameter)value; }
    }
}
