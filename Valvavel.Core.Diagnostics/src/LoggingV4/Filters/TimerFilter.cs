/*
 * Provides an NLog condition method named timer that becomes true once a given number of seconds
 * have passed since the last write time of the first existing candidate NLog configuration file.
 * The chosen path and its write time are cached in static fields, and both are read only once
 * until Reset clears them.
 */
using System;
using NLog;

namespace VALVAVEL.Core.Diagnostics.LoggingV4.Filters
{
    [NLog.Conditions.ConditionMethods]
    public class TimerFilter
    {
        /// <summary>
        /// DateTime.MaxValue marks a write time that has not been read yet.
        /// </summary>
        public static DateTime _logFileWriteTime = DateTime.MaxValue;
        static int _count = 0;

        [NLog.Conditions.ConditionMethod("timer")]
        public static bool Timer(int secounds)
        {
            DateTime lastWrite = GetFileLastWriteTime();
            // With secounds = 30 and a last write at 10:00:00, this returns true from after
            // 10:00:30. If no candidate file exists, MaxValue stays and the result is false.
            return lastWrite != DateTime.MaxValue && DateTime.Now > lastWrite.AddSeconds(secounds);
        }

        public static void Reset()
        {
            LogFileUsed = null;
            _logFileWriteTime = DateTime.MaxValue;
        }

        public static string LogFileUsed { get; private set; }

        private static DateTime GetFileLastWriteTime()
        {
            // Once a write time is cached it is not read again, even if the file changes, until
            // Reset runs.
            if (_logFileWriteTime == DateTime.MaxValue)
            {
                string logFile = GetusedLogFile();
                if (logFile != null)
                { 
 
                    _logFileWriteTime = System.IO.File.GetLastWriteTime(logFile);
                }
            }

            return _logFileWriteTime;
        }


        private static string GetusedLogFile()
        {
            if (LogFileUsed == null)
            {
                // Candidates are tried in the order NLog returns them, and the first one that
                // exists on disk is used.
                foreach (var candidate in LogManager.GetCurrentClassLogger().Factory.GetCandidateConfigFilePaths())
                {
                    if (System.IO.File.Exists(candidate))
                    {
                        LogFileUsed = candidate;
                        break;
                    }
                }
            }

            return LogFileUsed;
        }
    }
}
