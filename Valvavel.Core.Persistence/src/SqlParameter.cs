/*
 * Wraps one named query parameter and its value. Each typed constructor first chains to the
 * constructor that takes only the parameter info, which rejects null and stores that info. The
 * constructor then wraps the value in a SqlConstant, and the Value property reads the value back
 * from it. SqlParameterCollection holds these parameters as a list and finds one by the name on a
 * given parameter info.
 */
using System;
using System.Collections.Generic;
using Valvavel.Core.Persistence.SqlQuery;

namespace Valvavel.Core.Persistence
{
	public class SqlParameter : ISqlParameter
	{
		#region Fields

		private readonly ParameterInfo _parameterInfo;
		private readonly SqlConstant _value;

		#endregion

		#region Constructors

		public SqlParameter(IParameterInfo paramInfo, bool value)
			: this(paramInfo)
		{
			_value = new SqlConstant(value);
		}

		public SqlParameter(IParameterInfo paramInfo, bool? value )
			: this(paramInfo)
		{
			_value = new SqlConstant(value);
		}

		public SqlParameter(IParameterInfo paramInfo, double value)
			: this(paramInfo)
		{
			_value = new SqlConstant(value);
		}

		public SqlParameter(IParameterInfo paramInfo, double? value)
			: this(paramInfo)
		{
			_value = new SqlConstant(value);
		}

		public SqlParameter(IParameterInfo paramInfo, decimal value)
			: this(paramInfo)
		{
			_value = new SqlConstant(value);
		}

		public SqlParameter(IParameterInfo paramInfo, decimal? value)
			: this(paramInfo)
		{
			_value = new SqlConstant(value);
		}

		public SqlParameter(IParameterInfo paramInfo, int value)
			: this(paramInfo)
		{
			_value = new SqlConstant(value);
		}

		public SqlParameter(IParameterInfo paramInfo, int? value)
			: this(paramInfo)
		{
			_value = new SqlConstant(value);
		}

		public SqlParameter(IParameterInfo paramInfo, string value)
			: this(paramInfo)
		{
			_value = new SqlConstant(value);
		}

		public SqlParameter(IParameterInfo paramInfo, DateTime value)
			: this(paramInfo)
		{
			_value = new SqlConstant(value);
		}

		public SqlParameter(IParameterInfo paramInfo, DateTime? value)
			: this(paramInfo)
		{
			_value = new SqlConstant(value);
		}

		public SqlParameter(IParameterInfo paramInfo, Guid value)
			: this(paramInfo)
		{
			_value = new SqlConstant(value);
		}

		public SqlParameter(IParameterInfo paramInfo, Guid? value)
			: this(paramInfo)
		{
			_value = new SqlConstant(value);
		}

		public SqlParameter(IParameterInfo paramInfo, SqlConstant value)
			: this(paramInfo)
		{
			_value = value;
		}

		public SqlParameter(IParameterInfo paramInfo, Int32[] value)
			: this(paramInfo)
		{
			_value = new SqlConstant(value);
		}

		public SqlParameter(IParameterInfo paramInfo, String[] value)
			: this(paramInfo)
		{
			_value = new SqlConstant(value);
		}

		public SqlParameter(IParameterInfo paramInfo, Double[] value)
			: this(paramInfo)
		{
			_value = new SqlConstant(value);
		}

		/// <summary>
		/// Every typed constructor runs this one first through this(paramInfo), so the null check
		/// and the cast happen before the value is wrapped.
		/// </summary>
		public SqlParameter(IParameterInfo paramInfo)
		{
			if (paramInfo == null)
			{
				throw new ArgumentNullException("paramInfo");
			}
			// The cast needs the concrete ParameterInfo type, so any other IParameterInfo
			// implementation fails here with InvalidCastException.
			_parameterInfo = (ParameterInfo)paramInfo;
		}

		#endregion

		#region Properties

		public string Name
		{
			get
			{
				return _parameterInfo.Name;
			}
			// The name is stored on the parameter info, not on this object, so renaming changes
			// what the ParameterInfo property reports and what the collection indexer matches.
			internal set
			{
				_parameterInfo.Name = value;
			}
		}

		public object Value
		{
			get
			{
				return _value.Value;
			}
		}

		public IParameterInfo ParameterInfo
		{
			get
			{
				return _parameterInfo;
			}
		}

		#endregion
	}

	public class SqlParameterCollection : List<ISqlParameter>, ISqlParameterCollection
	{
		public ISqlParameter this[IParameterInfo parameterInfo]
		{
			get
			{
				if (parameterInfo == null)
				{
					throw new ArgumentNullException("parameterInfo");
				}

				// Names are compared with string equality, which is ordinal and case-sensitive. If
				// names repeat, the first match wins: for "A", "B", "A", a lookup of "A" returns
				// the first entry. Null is returned when nothing matches.
				foreach (ISqlParameter p in this)
				{
					if (p.Name == parameterInfo.Name)
					{
						return p;
					}
				}
				return null;
			}
		}
	}
}
