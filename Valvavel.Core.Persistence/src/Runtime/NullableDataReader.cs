/*
 * Wraps an IDataReader assigned through Reader and exposes typed getters in pairs. Each pair has a
 * plain getter that forwards to the reader and a nullable one that returns null for database NULL
 * instead of reading. Most nullable getters share GetNullable, which checks IsDBNull before
 * calling the plain method. Unsigned and TimeSpan values go through GetValue conversion or
 * reflection, since IDataReader declares no getters for them. Reader must be assigned before any
 * getter is called.
 */
using System;
using System.Data;
using System.Globalization;
using System.Reflection;

using VALVAVEL.Core.Persistence.v3._0.Resources;

namespace Valvavel.Core.Persistence.Runtime
{
	internal class NullableDataReader
	{
		/// <summary>
		/// No constructor sets this; it stays null until Reader is assigned, and any getter called
		/// before then throws NullReferenceException.
		/// </summary>
		private IDataReader _dataReader;

		public IDataReader Reader
		{
			get { return _dataReader; }
			set { _dataReader = value; }
		}

		public bool GetBoolean( int index )
		{
			return _dataReader.GetBoolean( index );
		}

		public bool? GetNullableBoolean( int index )
		{
			return GetNullable( index, _dataReader.GetBoolean );
		}

		public byte GetByte( int index )
		{
			return _dataReader.GetByte( index );
		}

		public byte? GetNullableByte( int index )
		{
			return GetNullable( index, _dataReader.GetByte );
		}

		public byte[] GetBytes( int index )
		{
			// Casts the whole column value; a NULL column yields DBNull and the cast throws
			// InvalidCastException, so callers check IsDBNull first.
			return (byte[])_dataReader.GetValue( index );
		}

		public char GetChar( int index )
		{
			return _dataReader.GetChar( index );
		}

		public char? GetNullableChar( int index )
		{
			return GetNullable( index, _dataReader.GetChar );
		}

		public DateTime GetDateTime( int index )
		{
			return _dataReader.GetDateTime( index );
		}

		public DateTime? GetNullableDateTime( int index )
		{
			return GetNullable( index, _dataReader.GetDateTime );
		}

		public TimeSpan GetTimeSpan( int index )
		{
			// Looked up on the reader's runtime type because IDataReader has no GetTimeSpan; only
			// a public GetTimeSpan(int) on the concrete reader class matches.
			var getTimeSpanMethod = _dataReader.GetType().GetMethod( "GetTimeSpan", new[] { typeof( int ) } );

			if( getTimeSpanMethod == null )
			{
				throw new EntityStorageException( ExceptionResources.InvalidEntityTimeSpanNotSupported );
			}
			
			// An exception thrown inside the reader's method reaches the caller wrapped in
			// TargetInvocationException by Invoke.
			return (TimeSpan)getTimeSpanMethod.Invoke( _dataReader, new object[] { index } );
		}

		public TimeSpan? GetNullableTimeSpan( int index )
		{
			// Passes this class's reflective GetTimeSpan, so the NULL check runs before the
			// reflection lookup.
			return GetNullable( index, GetTimeSpan );
		}

		public decimal GetDecimal( int index )
		{
			return _dataReader.GetDecimal( index );
		}

		public decimal? GetNullableDecimal( int index )
		{
			return GetNullable( index, _dataReader.GetDecimal );
		}

		public double GetDouble( int index )
		{
			return _dataReader.GetDouble( index );
		}

		public double? GetNullableDouble( int index )
		{
			return GetNullable( index, _dataReader.GetDouble );
		}

		public Type GetFieldType( int index )
		{
			return _dataReader.GetFieldType( index );
		}

		public float GetFloat( int index )
		{
			return _dataReader.GetFloat( index );
		}

		public float? GetNullableFloat( int index )
		{
			return GetNullable( index, _dataReader.GetFloat );
		}

		public int GetOrdinal( string columnName )
		{
			if( columnName == null )
			{
				throw new ArgumentNullException( "columnName" );
			}
			
			return _dataReader.GetOrdinal( columnName );
		}

		public Guid GetGuid( int index )
		{
			return _dataReader.GetGuid( index );
		}

		public Guid? GetNullableGuid( int index )
		{
			return GetNullable( index, _dataReader.GetGuid );
		}

		public Int16 GetInt16( int index )
		{
			return _dataReader.GetInt16( index );
		}

		public Int16? GetNullableInt16( int index )
		{
			return GetNullable( index, _dataReader.GetInt16 );
		}

		public Int32 GetInt32( int index )
		{
			return _dataReader.GetInt32( index );
		}

		public Int32? GetNullableInt32( int index )
		{
			return GetNullable( index, _dataReader.GetInt32 );
		}

		public Int64 GetInt64( int index )
		{
			return _dataReader.GetInt64( index );
		}

		public Int64? GetNullableInt64( int index )
		{
			return GetNullable( index, _dataReader.GetInt64 );
		}

		public UInt32 GetUint( int index )
		{
			// Convert accepts any convertible value, so a stored long 42 becomes 42u; negative or
			// too large values throw OverflowException.
			return Convert.ToUInt32( _dataReader.GetValue( index ), CultureInfo.InvariantCulture );
		}

		public UInt32? GetNullableUint( int index )
		{
			var value = _dataReader.GetValue( index );

			// DBNull.Value is a single shared instance, so reference comparison detects NULL; the
			// null check also covers a reader returning null.
			if( value != null && value != DBNull.Value )
			{
				return Convert.ToUInt32( value, CultureInfo.InvariantCulture );
			}

			return null;
		}

		public UInt16 GetUshort( int index )
		{
			return Convert.ToUInt16( _dataReader.GetValue( index ), CultureInfo.InvariantCulture );
		}

		public UInt16? GetNullableUshort( int index )
		{
			var value = _dataReader.GetValue( index );

			if( value != null && value != DBNull.Value )
			{
				return Convert.ToUInt16( value, CultureInfo.InvariantCulture );
			}
			
			return null;
		}

		public string GetString( int index )
		{
			// Unlike most plain getters, this one returns null for a NULL column instead of
			// throwing.
			if( _dataReader.IsDBNull( index ) )
			{
				return null;
			}
			
			return _dataReader.GetString( index );
		}

		public object GetValue( int index )
		{
			return _dataReader.GetValue( index );
		}

		public bool IsDBNull( int index )
		{
			return _dataReader.IsDBNull( index );
		}

		/// <summary>
		/// Checks IsDBNull before reading, because the typed IDataReader getters throw on NULL. For
		/// example, an INT column holding NULL gives null rather than an exception.
		/// </summary>
		private T? GetNullable<T>( int ordinal, DataReaderGetMethod<T> dataReaderGetMethod ) where T : struct
		{
			if( _dataReader.IsDBNull( ordinal ) )
			{
				return null;
			}

			return dataReaderGetMethod( ordinal );
		}
	}
}
