using System;
using System.Data;
using VALVAVEL.Core.Diagnostics.LoggingV4;
using VALVAVEL.Core.Persistence.v3._0.Resources;

namespace Valvavel.Core.Persistence.Runtime
{
	/// <summary>
	/// An abstract base class for mappers.
	/// </summary>
	/// <typeparam name="T">The entity type of the mapper</typeparam>
	public abstract class Mapper<T> : IMapper, IDisposable where T : class
	{
		private static readonly Logger _log = LogManager.GetCurrentClassLogger();
		private string _databaseProviderName;
		private IEntityContext _entityContext;
		private bool _disposed;

		#region IDisposable methods

		/// <summary>
		/// Dispose all resources used by the object.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Dispose all resources used by the object.
		/// </summary>
		/// <param name="disposing">True when called from <see cref="Dispose()"/>, false when called from the finalizer.</param>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Release all objects.
				_entityContext = null;
			}

			_disposed = true;
		}

		/// <summary>
		/// Chekcs if the object is disposed or not
		/// </summary>
		/// <exception cref="ObjectDisposedException">Thrown when the object is disposed.</exception>
		protected void CheckIfObjectIsDisposed()
		{
			if (Disposed)
			{
				throw new ObjectDisposedException(GetType().ToString());
			}
		}

		/// <summary>
		/// Destructor for the object.
		/// </summary>
		~Mapper()
		{
			Dispose(false);
		}
		#endregion

		/// <summary>
		/// The entity type of the mapper.
		/// </summary>
		/// <value>
		/// The type of the entity that the mapper handles.
		/// </value>
		public Type EntityType
		{
			get
			{
				CheckIfObjectIsDisposed();
				return typeof(T);
			}
		}

		/// <summary>
		/// Get the database provider.
		/// </summary>
		internal DatabaseProvider DatabaseProvider
		{
			get
			{
				CheckIfObjectIsDisposed();
				return (DatabaseProvider)Context.GetProviderInstance(_databaseProviderName);
			}
		}

		/// <summary>
		/// Gets or sets the entity context.
		/// </summary>
		public IEntityContext Context
		{
			get
			{
				CheckIfObjectIsDisposed();
				return _entityContext ?? EntityContextScope.SafeCurrent;
			}
			set
			{
				CheckIfObjectIsDisposed();
				_entityContext = value;
			}
		}

		/// <summary>
		/// Get the database provider name.
		/// </summary>
		/// <value>
		/// Database provider name.
		/// </value>
		public string DatabaseProviderName
		{
			get
			{
				CheckIfObjectIsDisposed();
				return _databaseProviderName;
			}
			set
			{
				CheckIfObjectIsDisposed();
				_databaseProviderName = value;
			}
		}

		/// <summary>
		/// Get if the object is disposed or not.
		/// </summary>
		protected bool Disposed
		{
			get
			{
				return _disposed;
			}
		}

		#region "DataReader Helpers"

		/// <summary>
		/// Get the SqlRenderer.
		/// </summary>
		/// <param name="isGenericQueryEntity">True if the entity is a generic query entity.</param>
		/// <returns>Returns a SQL rendering object.</returns>
		/// <exception cref="ObjectDisposedException">Thrown when the object is disposed.</exception>
		protected ISqlRenderer GetSqlRenderer(bool isGenericQueryEntity = false)
		{
			CheckIfObjectIsDisposed();
			return DatabaseProvider.GetSqlRenderer(Context, isGenericQueryEntity ? ColumnAliasMode.GenericQuery : ColumnAliasMode.ColumnName);
		}

		/// <summary>
		/// Get a data reader from a select statement.
		/// </summary>
		/// <param name="renderer">The sql renderer.</param>
		/// <param name="sqlSelect">The select statement.</param>
		/// <param name="queryParameters">The query parameters.</param>
		/// <param name="dbCommand">The command object.</param>
		/// <returns>A data reader from a select statement.</returns>
		/// <exception cref="ObjectDisposedException">Thrown when the object is disposed.</exception>
		protected virtual IDataReader GetDataReaderFromSelect(ISqlRenderer renderer, string sqlSelect, ISqlParameterCollection queryParameters, IDbCommand dbCommand)
		{
			CheckIfObjectIsDisposed();

			try
			{
				DatabaseProvider provider = DatabaseProvider;

				if (queryParameters != null)
				{
					foreach (ISqlParameter par in queryParameters)
					{
						IDbDataParameter param = provider.CreateParameter(dbCommand, renderer.RenderParameter(par.Name), par.Value, null);
						dbCommand.Parameters.Add(param);
					}
				}

				SqlStatementTracer.TraceSqlQuery(sqlSelect);

				// Check if SP is used
				if (sqlSelect.Equals("?") && (queryParameters != null) && queryParameters.Count == 1 && queryParameters[0].Value is string && ((queryParameters[0].Value as string).ToUpperInvariant().StartsWith("@COMMAND:")))
				{
					dbCommand.CommandText = (queryParameters[0].Value as string).Substring(9);
					dbCommand.Parameters.Clear();
				}
				else
				{
					dbCommand.CommandText = sqlSelect;
				}

				return dbCommand.ExecuteReader();
			}
			catch (Exception e)
			{
				throw new EntityStorageException(ExceptionResources.UnableToGetReaderFromSelect, e, dbCommand);
			}
		}
		#endregion

		/// <summary>
		/// Trace a command.
		/// </summary>
		/// <param name="dbCommand">The command to trace.</param>
		protected static void TraceCommand(IDbCommand dbCommand)
		{
			if (_log.IsDebugEnabled)
			{
				_log.Debug(DebugHelper.GetParametersAsString(dbCommand));
			}
		}
	}
}
