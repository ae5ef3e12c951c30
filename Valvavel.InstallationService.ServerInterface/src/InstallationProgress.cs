/*
 * Value type carrying one progress report for an update's installation, sent to clients through
 * SendInstallationProgress.
 */
using Valvavel.InstallationService.Common;
using System;

namespace Valvavel.InstallationService.ServerInterface
{
    public struct InstallationProgress
    {
        public Update  Update { get; set; }
        public long    TotalTicks { get; set; }
        public long    CurrentTicks { get; set; }
        /// <summary>
        /// Null in a default instance, since it is a string.
        /// </summary>
        public string  Action { get; set; }
    }
}
