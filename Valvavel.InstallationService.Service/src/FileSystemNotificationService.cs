using System;
using System.Collections.Generic;
using System.IO;
using Valvavel.InstallationService.Common;

namespace Valvavel.InstallationService.Service
{
    /// <summary>
    /// Watches the updates folders and logs when updates.xml or updates_potential.xml are changed
    /// by others; the service disables it while it writes these files itself.
    /// </summary>
    internal class FileSystemNotificationService
    {
        /// <summary>
        /// One shared instance, so enable and disable always act on the same watcher list.
        /// </summary>
        private static readonly Lazy<FileSystemNotificationService> _instance = new Lazy<FileSystemNotificationService>(() => new FileSystemNotificationService());
        private readonly List<FileSystemWatcher> _watchers = new List<FileSystemWatcher>();

        internal static FileSystemNotificationService Instance => _instance.Value;

        internal void EnableFileSystemWatcher()
        {
            // The lock keeps a concurrent enable and disable from building or toggling the list at
            // the same time.
            lock (_watchers)
            {
                // Watchers are built only while none exist. Folders missing at that moment are
                // skipped and are retried on a later enable only if no watcher was created at all.
                if (_watchers.Count == 0)
                {
                    foreach (var folder in PathHelper.UpdatesFolderList())
                    {
                        if (!Directory.Exists(folder))
                            continue;
                        // The pattern covers both updates.xml and updates_potential.xml.
                        var watcher = new FileSystemWatcher(folder, "updates*.xml") { NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName };
                        watcher.Changed += OnUpdatesChanged;
                        watcher.Created += OnUpdatesChanged;
                        watcher.Deleted += OnUpdatesChanged;
                        _watchers.Add(watcher);
                    }
                }
                _watchers.ForEach(watcher => watcher.EnableRaisingEvents = true);
            }
        }

        internal void DisableFileSystemWatcher()
        {
            lock (_watchers)
            {
                _watchers.ForEach(watcher => watcher.EnableRaisingEvents = false);
            }
        }

        private static void OnUpdatesChanged(object sender, FileSystemEventArgs e)
        {
            PathHelper.NetsetupLogger.Info($"Updates changed: {e.ChangeType} {e.FullPath}");
        }
    }
}
