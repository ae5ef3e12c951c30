using System;

namespace VALVAVEL.Core.Diagnostics.LoggingV4
{

    /// <summary>Provides static methods for adding information to, and removing information from the Global Diagnostics Context.</summary>
    [Obsolete("Use NLog.GlobalDiagnosticsContext instead")]
    public sealed class Gdc
    {
        /// <summary>
        /// Private: all members are static.
        /// </summary>
        Gdc() { }
        #region API

        /// <summary>Sets an item in the Global Diagnostics Context.</summary>
        /// <param name="item">The tag.</param>
        /// <param name="value">The corresponding value to be associated with the tag.</param>
        [Obsolete("Use NLog.GlobalDiagnosticsContext instead")]
        public static void Set(string item, string value)
        {
            // Overwrites any earlier value for the tag.
            _dict[item] = value;
        }

        /// <summary>Gets an item from the Global Diagnostics Context</summary>
        /// <param name="item">The tag</param>
        [Obsolete("Use NLog.GlobalDiagnosticsContext instead")]
        public static string Get(string item)
        {
            // Hashtable yields null for a missing tag, so a missing tag and a tag set to null both
            // read as empty.
            object rValue = _dict[item];
            if (rValue == null) return string.Empty;
            return (string) rValue;
        }

        /// <summary>Checks to see if an item is in this Global Diagnostics Context.</summary>
        /// <param name="item">The tag</param>
        /// <returns>True if it is defined; otherwise false.</returns>
        [Obsolete("Use NLog.GlobalDiagnosticsContext instead")]
        public static bool Contains(string item)
        {
            // Returns true for a tag set to null, even though Get returns empty for it.
            return _dict.Contains(item);
        }

        /// <summary>Removes an item from the Global Diagnostics Context.</summary>
        /// <param name="item">The tag</param>
        [Obsolete("Use NLog.GlobalDiagnosticsContext instead")]
        public static void Remove(string item)
        {
            _dict.Remove(item);
        }

        /// <summary>Clears the Global Diagnostics Context.</summary>
        [Obsolete("Use NLog.GlobalDiagnosticsContext instead")]
        public static void Clear()
        {
            _dict.Clear();
        }

        #endregion

        /// <summary>
        /// One table shared by all callers in the AppDomain.
        /// </summary>
        static System.Collections.IDictionary _dict = new System.Collections.Hashtable();
                    
    }
}
