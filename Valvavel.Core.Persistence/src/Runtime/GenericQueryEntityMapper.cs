/*
 * Maps rows of rendered select queries onto generic query entities of type T. Each row's values go
 * into an object array, which is passed with the context and an upper-cased column name to
 * position map to T's constructor taking (IEntityContext, IDictionary<string,int>, object[]).
 * GetEntityReader returns a collection that takes over the open connection scope, reader and
 * command. LoadEntities fills a caller's collection eagerly and Count runs a row-count query; both
 * open and close their own connection scope and command.
 */
using System;
using System.Data;
using System.Globalization;
using System.Collections.Generic;
using System.Reflection;

using Valvavel.Core.Persistence.Utilities;
using Valvavel.Core.Persistence.SqlQuery;
using VALVAVEL.Core.Persistence.v3._0.Resources;

namespace Valvavel.Core.Persistence.Runtime
{
	public class GenericQueryEntityMapper<T> : Mapper<T>, IGenericQueryEntityMapper<T> where T : class, IGenericQueryEntity
	{
		#region Mapper<T> Members

		#region Dispose Pattern

		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		#endregion

		#endregion

		#region IgenericQueryEntityMapper<T> Members

		public IQueryEntityCollection<T> GetEntityReader( ISelectQuery select )
		{
			CheckIfObjectIsDisposed();

			var sqlRenderer = GetSqlRenderer( true );
			var databaseProvider = DatabaseProvider;
			// Not in a using block because the returned collection takes ownership of the scope on
			// success; it is disposed here only when rendering or opening the reader fails.
			var databaseConnectionScope = new DatabaseConnectionScope( databaseProvider );

			try
			{
				var command = databaseProvider.NewCommand();
				var query = sqlRenderer.RenderSelect( select, command, databaseProvider );
				var dataReader = GetDataReaderFromSelect( sqlRenderer, query, null, command );
				
				return new GenericQueryCollection<T>( Context, databaseConnectionScope, dataReader, command, query, CreateMemberNameToArrayIndex( dataReader ) );
			}
			catch
			{
				// Releases the connection only on failure, then rethrows the original exception
				// unchanged.
				databaseConnectionScope.Dispose();

				throw;
			}
		}

		public void LoadEntities( ICollection<T> entityCollection, ISelectQuery selectQuery )
		{
			CheckIfObjectIsDisposed();

			if( entityCollection == null )
			{
				throw new ArgumentNullException( "entityCollection" );
			}

			var sqlRenderer = GetSqlRenderer( true );
			// Resolved before any database work, so a T lacking the required constructor fails
			// with MissingMethodException before a connection is opened.
			var constructor = CreateConstructorForGenericObject();
			var databaseProvider = DatabaseProvider;

			using( new DatabaseConnectionScope( databaseProvider ) )
			{
				using( var command = databaseProvider.NewCommand() )
				{
					try
					{
						// The renderer receives the result of selectQuery.Clone() rather than the
						// caller's query object.
						using( var dataReader = GetDataReaderFromSelect( sqlRenderer, sqlRenderer.RenderSelect( (ISelectQuery)selectQuery.Clone(), command, databaseProvider ), null, command ) )
						{
							var memberNameToArrayIndex = CreateMemberNameToArrayIndex( dataReader );

							while( dataReader.Read() )
							{
								// Sized by FieldCount so positions line up with the indexes in
								// memberNameToArrayIndex; a new array is built for each row.
								var values = new object[ dataReader.FieldCount ];
								dataReader.GetValues( values );
								var parameters = new object[] { Context, memberNameToArrayIndex, values };
								var newOne = (T)constructor.Invoke( parameters );
								entityCollection.Add( newOne );
							}
						}
					}
					finally
					{
						// Runs whether reading succeeds or throws, before the command itself is
						// disposed.
						SAParameterDisposer.DisposeSAParameters( command );
					}
				}
			}
		}

		public int Count( ISelectQuery selectQuery )
		{
			var databaseProvider = DatabaseProvider;

			using( new DatabaseConnectionScope( databaseProvider ) )
			{
				using( var command = databaseProvider.NewCommand() )
				{
					try
					{
						var sqlRenderer = GetSqlRenderer( false );
						command.CommandText = sqlRenderer.RenderRowCount( selectQuery, command, databaseProvider );

						// A null scalar converts to 0; a value outside int range throws
						// OverflowException, which the catch below wraps like any other failure.
						return Convert.ToInt32( command.ExecuteScalar(), CultureInfo.InvariantCulture );
					}
					catch( Exception exception )
					{
						// Keeps the full exception text and the failing command in the wrapper.
						throw new EntityStorageException( exception.ToString(), exception, command );
					}
					finally
					{
						SAParameterDisposer.DisposeSAParameters( command );
					}
				}
			}
		}

		#endregion

		private static ConstructorInfo CreateConstructorForGenericObject()
		{
			Type thisType = typeof( T );
			Type contextType = typeof( IEntityContext );
			Type dictionaryType = typeof( IDictionary<string, int> );
			Type valueArrayType = typeof( object[] );

			// GetConstructor with a type array matches only a public instance constructor with
			// exactly these three parameter types.
			var constructor = thisType.GetConstructor( new[] { contextType, dictionaryType, valueArrayType } );

			if( constructor == null )
			{
				throw new MissingMethodException( "ctor" );
			}

			return constructor;
		}

		private static Dictionary<string, int> CreateMemberNameToArrayIndex( IDataReader dataReader )
		{
			var memberNameToArrayIndex = new Dictionary<string, int>();

			using( var schemaTable = dataReader.GetSchemaTable() )
			{
				if( schemaTable == null )
				{
					throw new InvalidOperationException( ExceptionResources.UnableToGetSchema );
				}

				var orderIndex = 0;

				foreach( DataRow dataRow in schemaTable.Rows )
				{
					var columnName = (string)dataRow[ "ColumnName" ];
					// Example: columns Id, name give {ID: 0, NAME: 1}. Because keys are
					// upper-cased, columns Name and NAME collide and Add throws ArgumentException.
					memberNameToArrayIndex.Add( columnName.ToUpper( CultureInfo.InvariantCulture ), orderIndex );
					orderIndex++;
				}

				return memberNameToArrayIndex;
			}
		}
	}
}
