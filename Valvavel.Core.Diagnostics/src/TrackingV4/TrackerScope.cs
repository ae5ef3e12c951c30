/*
 * Each scope writes start, check and stop events under its own relation id to the Track that the
 * shared Trackers returns for its name, so a using block marks a timed span and two scopes with
 * one name stay apart.
 */
using System;

namespace VALVAVEL.Core.Diagnostics.TrackingV4
{
    /// <summary>
    /// A named scope whose start, checks and stop (on Dispose) are track events of one relation of
    /// the tracker with the scope's name.
    /// </summary>
    public class TrackerScope : ITrackerScope
    {
        /// <summary>
        /// The cast at the constructor throws InvalidCastException if the indexer returns anything
        /// other than a Track.
        /// </summary>
        private static readonly Trackers _trackers = new Trackers();
        private readonly Track _tracker;
        private readonly string _name;
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so the id is fresh for each
        /// instance.
        /// </summary>
        private readonly string _relation = Guid.NewGuid().ToString("N");

        public TrackerScope(string name)
        {
            _name = name;
            _tracker = (Track) _trackers[name];
        }

        public ITrackerScope Start(string message, params object[] parameters) { return Start(null, 0, message, parameters); }
        public ITrackerScope Start() { return Start(string.Empty); }
        public void Check(string message, params object[] parameters) { Check(null, 0, message, parameters); }
        public void Check() { Check(string.Empty); }

        public ITrackerScope Start(string fileName, int line, string message, params object[] parameters)
        {
            _tracker.Write(TrackTypes.Start, fileName, line, _relation, _name, message, parameters);
            return this;
        }

        public ITrackerScope Start(string fileName, int line) { return Start(fileName, line, string.Empty); }

        public void Check(string fileName, int line, string message, params object[] parameters)
        {
            _tracker.Write(TrackTypes.Check, fileName, line, _relation, _name, message, parameters);
        }

        public void Check(string fileName, int line) { Check(fileName, line, string.Empty); }

        public void Dispose()
        {
            // Each call writes a Stop, so disposing twice writes two stops.
            _tracker.Write(TrackTypes.Stop, null, 0, _relation, _name, string.Empty, null);
        }
    }
}
