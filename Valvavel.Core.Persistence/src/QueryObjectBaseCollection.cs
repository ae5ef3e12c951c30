using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace Valvavel.Core.Persistence
{
	/// <summary>
	/// Reads query results one row at a time from an open data reader. The collection owns the
	/// reader, its command and the connection scope, and disposes them when it is disposed or the
	/// reader is exhausted. It can be enumerated once.
	/// </summary>
	internal abstract class QueryObjectBaseCollection<T> : IQueryEntityCollection<T>, IQueryObjectResultReader
		where T : class
	{
		private readonly IEntityContext _context;
		private readonly DatabaseConnectionScope _databaseConnectionScope;
		private readonly IDataReader _queryResult;
		private readonly IDbCommand _command;
		private readonly string _sqlStatement;
		private bool _initialized;
		private bool _disposed;

		protected QueryObjectBaseCollection(IEntityContext context, DatabaseConnectionScope databaseConnectionScope, IDataReader queryResult, IDbCommand command, string sqlStatement)
		{
			_context = context;
			_databaseConnectionScope = databaseConnectionScope;
			_queryResult = queryResult;
			_command = command;
			_sqlStatement = sqlStatement;
		}

		protected IEntityContext Context
		{
			get { return _context; }
		}

		protected DatabaseConnectionScope DatabaseConnectionScope
		{
			get { return _databaseConnectionScope; }
		}

		protected int FieldCount
		{
			get { return _queryResult.FieldCount; }
		}

		IDataReader IQueryObjectResultReader.QueryResult
		{
			get { return _queryResult; }
		}

		/// <summary>
		/// The object of the current row.
		/// </summary>
		public abstract T Current { get; }

		object IEnumerator.Current
		{
			get { return Current; }
		}

		/// <summary>
		/// Runs once before the first row is read.
		/// </summary>
		protected virtual void InternalInit()
		{
		}

		public bool MoveNext()
		{
			if (_disposed)
			{
				return false;
			}

			if (!_initialized)
			{
				_initialized = true;
				InternalInit();
			}

			if (_queryResult.Read())
			{
				return true;
			}

			Dispose();
			return false;
		}

		public void Reset()
		{
			throw new NotSupportedException();
		}

		public IEnumerator<T> GetEnumerator()
		{
			return this;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this;
		}

		public void Dispose()
		{
			if (!_disposed)
			{
				_disposed = true;
				_queryResult.Dispose();
				if (_command != null)
				{
					_command.Dispose();
				}
				_databaseConnectionScope.Dispose();
			}
		}
	}
}
