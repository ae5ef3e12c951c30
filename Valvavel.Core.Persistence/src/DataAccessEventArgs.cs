/*
 * Carries an entity context name and a database provider name as event data; both are set once in
 * the constructor and are read-only afterwards.
 */
using System;

namespace Valvavel.Core.Persistence
{
    /// <summary>
    /// DataAccessEventArgs class 
    /// </summary>
    public class DataAccessEventArgs : EventArgs
    {
        private readonly string _entityContextName;
        private readonly string _databaseProviderName;

        /// <summary>
        /// Neither argument is checked, so either property can return null.
        /// </summary>
        public DataAccessEventArgs(string entityContextName, string databaseProviderName)
        {
            _entityContextName = entityContextName;
            _databaseProviderName = databaseProviderName;
        }

        public string EntityContextName
        {
            get { return _entityContextName; }
        }

        public string DatabaseProviderName
        {
            get { return _databaseProviderName; }
        }
    }
}
