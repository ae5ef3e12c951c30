using System;

namespace Valvavel.Core.Persistence
{
    /// <summary>
    /// Carries whether a cache reset should revalidate its contents.
    /// </summary>
    public class EntityCacheResetEventArgs : EventArgs
    {
        private bool _validate = false;

        public EntityCacheResetEventArgs(bool validate)
        {
            _validate = validate;
        }

        /// <summary>
        /// Need to have validate in cache synchronizing since it always pulls from cache and data will not have changed.
        /// </summary>
        public bool Validate
        {
            get
            {
                return _validate;
            }
            set
            {
                _validate = value;
            }
        }
    }
}
