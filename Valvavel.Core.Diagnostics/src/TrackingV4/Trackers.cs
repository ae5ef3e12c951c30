using System.Collections;
using VALVAVEL.Core.Diagnostics.LoggingV4;

namespace VALVAVEL.Core.Diagnostics.TrackingV4
{
    /// <summary>
    /// This is the parent class of the Tracker types.
    /// </summary>
    public class Trackers
    {
        readonly Hashtable _loggerCache = new Hashtable();

        /// <summary>
        /// use this to get a custom Tracker by name.  Calling second time with same string is faster than the first time
        /// </summary>
        public ITracker this[string index]
        {
            get
            {
                string cachename = "Tracking." + index;

                // Hashtable returns null for a missing key, so a miss falls through to building
                // and initializing a new Track.
                var cachedLogger = (ITracker) _loggerCache[cachename];
                if (cachedLogger != null)
                    return cachedLogger;

                var newLogger = new Track();
                LogManager.Init(newLogger, cachename, typeof(Track));
                // Only the store is locked; the lookup above reads without the lock.
                lock (_loggerCache.SyncRoot)
                {
                    _loggerCache[cachename] = newLogger;
                }
                return newLogger; 
            }
        }
    }
}
