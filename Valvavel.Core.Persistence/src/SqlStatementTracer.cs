using VALVAVEL.Core.Diagnostics.LoggingV4;

namespace Valvavel.Core.Persistence
{
	/// <summary>
	/// Logs statements at Debug level only; parameter values are never written.
	/// </summary>
	internal static class SqlStatementTracer
	{
		private static readonly Logger _log = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Writes just the SQL query statement to the log (not parameters)
		/// </summary>
		public static void TraceSqlQuery(string sqlQuery)
		{
			_log.Debug(sqlQuery);
		}
	}
}        
