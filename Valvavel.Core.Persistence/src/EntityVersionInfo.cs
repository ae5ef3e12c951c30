/*
 * Holds a fixed set of version constants (2.0, 2.5 and 3.0) and reports 3.0 as the current
 * version, both as a Version object and as a string. Each property returns the same shared
 * instance on every call.
 */
using System;

namespace Valvavel.Core.Persistence
{
    public static class EntityVersionInfo
    {
        private static Version _version_2_0 = new Version(2, 0);
        private static Version _version_2_5 = new Version(2, 5);
        private static Version _version_3_0 = new Version(3, 0);
        /// <summary>
        /// Set after the 3.0 field in textual order, so it refers to the same object that
        /// Version300 returns.
        /// </summary>
        private static Version _currentVersion = _version_3_0;

        /// <summary>
        /// Gets the current.
        /// </summary>
        /// <value>The current.</value>
        public static string CurrentAsString
        {
            // A Version built from two components prints as "3.0".
            get { return _currentVersion.ToString(); }
        }

        /// <summary>
        /// Gets the current.
        /// </summary>
        /// <value>The current.</value>
        public static Version Current
        {
            get { return _currentVersion; }
        }

        public static Version Version200
        {
            get
            {
                return _version_2_0;
            }
        }

        public static Version Version250
        {
            get
            {
                return _version_2_5;
            }
        }

        public static Version Version300
        {
            get
            {
                return _version_3_0;
            }
        }
    }
}
