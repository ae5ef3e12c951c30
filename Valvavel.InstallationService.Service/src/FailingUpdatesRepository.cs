/*
 * Keeps a process-wide static list of updates whose installation failed, matched by the update's
 * Equals, and lets the installation queue refuse an update once it has failed too often.
 */
using System.Collections.Generic;
using System.Linq;
using Valvavel.InstallationService.Common;

namespace Valvavel.InstallationService.Service
{
    public static class FailingUpdatesRepository
    {
        static FailingUpdatesRepository()
        {
            Updates = new List<FailingUpdate>();
        }

        public static bool CanInstallUpdate(IUpdate update)
        {
            if (!Updates.Any(failedUpdate => failedUpdate.Update.Equals(update)))
            {
                return true;
            }
            // An update with an entry is allowed only while an entry of it has RetriesCount below
            // 3; AddFailingUpdate raises the count of the first equal entry.
            return Updates.Any(failedUpdate => failedUpdate.Update.Equals(update) && failedUpdate.RetriesCount < 3);
        }

        public static void AddFailingUpdate(IUpdate update)
        {
            var existingFailingUpdate = Updates.FirstOrDefault(e => e.Update.Equals(update));
            if (existingFailingUpdate != null)
            {
                existingFailingUpdate.RetriesCount++;
            }
            else
            {
                Updates.Add(new FailingUpdate
                {
                    Update = update
                });
            }
        }

        public static List<FailingUpdate> Updates { get; private set; }
    }
}
