using System;

namespace Valvavel.InstallationService.Service
{
    internal static class ExceptionHelper
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Writes the exception, with the part of the service it came from, to the service log.
        /// </summary>
        internal static void LogException(string logAttribute, Exception exception)
        {
            Logger.Error(exception, logAttribute);
            Common.PathHelper.WriteToLog(logAttribute + ": " + exception);
        }
    }
}
