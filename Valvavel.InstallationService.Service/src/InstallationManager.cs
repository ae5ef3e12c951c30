using System;
using System.Collections.Generic;
using System.Linq;
using Valvavel.InstallationService.Common;

namespace Valvavel.InstallationService.Service
{
    /// <summary>
    /// Keeps the installation history of this machine and whether an installation runs.
    /// </summary>
    internal class InstallationManager
    {
        private static readonly Lazy<InstallationManager> _instance = new Lazy<InstallationManager>(() => new InstallationManager());
        private readonly object _lock = new object();

        internal static InstallationManager Instance => _instance.Value;

        /// <summary>
        /// Set by the installation queue while it installs an update.
        /// </summary>
        internal static bool IsInstallationRunning { get; set; }

        internal void AddHistoryItem(HistoryItem item)
        {
            lock (_lock)
            {
                new HistoryItemList().AddItem(item);
            }
        }

        /// <summary>
        /// The history, oldest first.
        /// </summary>
        internal IList<HistoryItem> GetHistory()
        {
            lock (_lock)
            {
                return new HistoryItemList().GetList.ToList();
            }
        }
    }
}
