/*
 * Pairs an update with a retry counter whose setter ignores every assignment once the count holds
 * exactly 3.
 */
using Valvavel.InstallationService.Common;

namespace Valvavel.InstallationService.Service
{
    public class FailingUpdate
    {
        public IUpdate Update { get; set; }

        public int RetriesCount
        {
            get
            {
                return _retriesCount;
            }
            set
            {
                // Only the exact value 3 freezes the count; any other current value can still be
                // replaced, even by a number above 3.
                if (_retriesCount == 3)
                    return;
                else
                    _retriesCount = value;
            }
        }

        private int _retriesCount;
    }
}
