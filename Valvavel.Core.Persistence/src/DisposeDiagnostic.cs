/*
 * Logs an error built from a resource template with an object's runtime type, a runtime id and the
 * current stack trace; any failure while logging is swallowed.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using VALVAVEL.Core.Persistence.v3._0.Resources;
using Valvavel.Core.Common.Diagnostics;

namespace Valvavel.Core.Persistence
{
    internal static class DisposeDiagnostic
    {
        public static void ReportForgottenDispose<T>(T objectInstance, IRuntimeId runtimeId, ReportType reportType = ReportType.Default)
        {
            try
            {
                // A null objectInstance or runtimeId throws here and is caught below, so nothing
                // is logged.
                VALVAVEL.Core.Diagnostics.LoggingV4.Log<T>.Error(String.Format(CultureInfo.InvariantCulture, ExceptionResources.DisposeForgotten, objectInstance.GetType(), runtimeId.Value, Environment.StackTrace));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// LogOnly implicitly takes the value 1.
        /// </summary>
        public enum ReportType
        {
            Default = 0,
            LogOnly
        }
    }
}
