using System;

namespace VALVAVEL.Core.Diagnostics.LoggingV4
{
    /// <summary>
    /// Logs through the logger named after T.
    /// </summary>
    public static class Log<T>
    {
        /// <summary>
        /// Each closed type Log&lt;T&gt; gets its own logger, fetched once on first use and named
        /// by T's full name.
        /// </summary>
        private static readonly Logger _logger = LogManager.GetLogger(typeof(T).FullName);

        /// <summary>
        /// Format and arguments pass to the logger unchanged; formatting happens only there.
        /// </summary>
        public static void Trace(string format, params object[] args) { _logger.Trace(format, args); }
        public static void Debug(string format, params object[] args) { _logger.Debug(format, args); }
        public static void Info(string format, params object[] args) { _logger.Info(format, args); }
        public static void Warn(string format, params object[] args) { _logger.Warn(format, args); }
        public static void Error(string format, params object[] args) { _logger.Error(format, args); }
        public static void Fatal(string format, params object[] args) { _logger.Fatal(format, args); }

        public static void Trace(Exception exception, string format, params object[] args) { _logger.Trace(exception, format, args); }
        public static void Debug(Exception exception, string format, params object[] args) { _logger.Debug(exception, format, args); }
        public static void Info(Exception exception, string format, params object[] args) { _logger.Info(exception, format, args); }
        public static void Warn(Exception exception, string format, params object[] args) { _logger.Warn(exception, format, args); }
        public static void Error(Exception exception, string format, params object[] args) { _logger.Error(exception, format, args); }
        public static void Fatal(Exception exception, string format, params object[] args) { _logger.Fatal(exception, format, args); }
    }
}
