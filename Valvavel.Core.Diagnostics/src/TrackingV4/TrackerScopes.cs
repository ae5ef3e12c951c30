namespace VALVAVEL.Core.Diagnostics.TrackingV4
{
    /// <summary>
    /// use this to get a custom Tracker Scope by name.  Scopes are always new
    /// </summary>
    public class TrackerScopes
    {
        public ITrackerScope this[string index]
        {
            get
            {
                // Nothing is cached: every read returns a new TrackerScope for the name.
                return new TrackerScope(index);
            }
        }
    }
}
