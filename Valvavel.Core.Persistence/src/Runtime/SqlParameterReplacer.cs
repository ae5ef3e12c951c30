/*
 * Rewrites parameter placeholders in SQL text as Regex.Replace callbacks. The constructor indexes
 * the given parameters by name. ReplaceInParameter runs first over placeholders that follow IN. It
 * expands an array value into a parenthesised list of new numbered parameters and adds them to
 * that index. ReplaceParameter then runs over every @name. It appends the referenced parameter to
 * Result and returns the renderer's form of the name. Result therefore lists parameters in
 * placeholder order, with a repeat for each repeated placeholder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

using Valvavel.Core.Persistence.Configuration;
using VALVAVEL.Core.Persistence.v3._0.Resources;

namespace Valvavel.Core.Persistence.Runtime
{
	internal class SqlParameterReplacer
	{
		private readonly ISqlRenderer _renderer;
		private readonly Dictionary<string, ISqlParameter> _queryParameters = new Dictionary<string, ISqlParameter>();
		private readonly ISqlParameterCollection _queryParametersResult = new SqlParameterCollection();

		public SqlParameterReplacer(ISqlRenderer renderer, IEnumerable<ISqlParameter> queryParameters)
		{
			if (queryParameters == null)
			{
				throw new ArgumentNullException("queryParameters");
			}

			_renderer = renderer;

			foreach(ISqlParameter sqlParameter in queryParameters)
			{
				// Dictionary.Add throws on a duplicate name, so the incoming names must be unique.
				_queryParameters.Add(sqlParameter.Name, sqlParameter);
			}
		}

		public ISqlParameterCollection Result => _queryParametersResult;

		public string ReplaceInParameter(Match currentMatch)
		{
			string parameterName = currentMatch.Value;
			parameterName = parameterName.TrimStart('@');

			// Throws KeyNotFoundException for an unknown name; unlike ReplaceParameter, this
			// lookup is not wrapped.
			ISqlParameter existingParameter = _queryParameters[parameterName];

			string replacedParameter;
			if (existingParameter.Value is Array)
			{
				// An empty array is returned unchanged, as a single placeholder.
				int arraySize = ((Array)existingParameter.Value).Length;
				// An empty array is left as one parameter holding the array itself.
				if(arraySize > 0)
				{
					StringBuilder sb = new StringBuilder(arraySize);
					for (int i = 0; i < arraySize; i++)
					{
						// For "@ids" holding {3, 5}, the text becomes "(@ids0, @ids1)", and ids0 =
						// 3 and ids1 = 5 are added for the second pass to find. Adding ids0 again
						// throws, so each array parameter can be expanded only once per replacer.
						string newParameterName = parameterName + i;
						if (i == 0)
						{
							sb.AppendFormat("(@{0}", newParameterName);
						}
						else
						{
							sb.AppendFormat(", @{0}", newParameterName);
						}

						object arrayValue = ((Array)existingParameter.Value).GetValue(i);

						// A short or long element is stored as Int32, and Convert.ToInt32 throws
						// OverflowException for a long outside the Int32 range.
						if ((arrayValue is short) || (arrayValue is int) || (arrayValue is long))
						{
							_queryParameters.Add(newParameterName, new SqlParameter(new ParameterInfo(newParameterName), Convert.ToInt32(arrayValue, CultureInfo.InvariantCulture)));
						}
						else if (arrayValue is string)
						{
							_queryParameters.Add(newParameterName, new SqlParameter(new ParameterInfo(newParameterName), (string)arrayValue));
						}
						else if (arrayValue is double)
						{
							_queryParameters.Add(newParameterName, new SqlParameter(new ParameterInfo(newParameterName), (double)arrayValue));
						}
						else
						{
							throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, ExceptionResources.DataTypeNotSupported, arrayValue.GetType()));
						}
					}

					sb.Append(")");
					replacedParameter = sb.ToString();
				}
				else
				{
					replacedParameter = currentMatch.Value;
				}
			}
			else
			{
				// Non-array values keep their placeholder; the second pass handles them like any
				// other parameter.
				replacedParameter = currentMatch.Value;
			}

			return replacedParameter;
		}

		public string ReplaceParameter(Match currentMatch)
		{
			string parameterName = currentMatch.Value;
			parameterName = parameterName.TrimStart('@');

			try
			{
				// A name used twice in the SQL is added twice, so Result lines up with positional
				// placeholders.
				_queryParametersResult.Add(_queryParameters[parameterName]);
			}
			catch (KeyNotFoundException ex)
			{
				StringBuilder sb = new StringBuilder();
				foreach (string key in _queryParameters.Keys)
				{
					// The error message lists every known name, including the ones created by
					// array expansion.
					sb.AppendFormat("'{0}';", key);
				}

				throw new InvalidEntityConfigurationException(string.Format(CultureInfo.InvariantCulture, ExceptionResources.InvalidParameterDefinition, parameterName, sb), ex);
			}

			return _renderer.RenderParameter(parameterName);
		}
	}
}
