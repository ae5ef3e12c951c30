using System;

namespace Valvavel.Core.Persistence
{
    /// <summary>
    /// DatabaseProviderNewEvena args class 
    /// </summary>
    public class DatabaseProviderNewEventArgs : EventArgs
    {
        /// <summary>
        /// All three values are set only in the constructor and exposed read-only.
        /// </summary>
        private string _providerName;
        private IDatabaseProvider _databaseProvider;
        /// <summary>
        /// This is whatever thread id the raiser passed, not the thread the handler happens to run
        /// on.
        /// </summary>
        private int _managedThreadId;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="providerName"></param>
        /// <param name="databaseProvider"></param>
        /// <param name="managedThreadId"></param>
        public DatabaseProviderNewEventArgs(string providerName, IDatabaseProvider databaseProvider, int managedThreadId)
        {
            _databaseProvider = databaseProvider;
            _providerName = providerName;
            _managedThreadId = managedThreadId;
        }

        /// <summary>
        /// ProviderName
        /// </summary>
        public string ProviderName
        {
            get { return _providerName; }
        }

        /// <summary>
        /// DatabaseProvider to be constructed
        /// </summary>
        public IDatabaseProvider DatabaseProvider
        {
            get { return _databaseProvider; }
        }

        /// <summary>
        /// ManagedThread
        /// </summary>
        public int ManagedThreadId
        {
            get
            {
                return _managedThreadId;
            }
        }
    }
}
