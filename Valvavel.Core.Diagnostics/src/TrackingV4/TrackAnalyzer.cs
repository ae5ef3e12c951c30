/*
 * Pairs tracking lines by logger and relation id and reports elapsed time to a callback. The time
 * is the difference between two parsed timestamps. _timestamps keeps, for Start and for Check, the
 * last timestamp seen per logger and relation. A Start line records its time. A Check line is
 * measured from the previous check, or else from the start, and then becomes the newest check. A
 * Stop line is measured from both, and then both are removed. Lines must arrive in logged order
 * for the differences to mean anything.
 */
using System.Collections.Generic;
using System.Globalization;

namespace VALVAVEL.Core.Diagnostics.TrackingV4
{
    /// <summary>
    /// Matches start/check/stop messages across streams to determine if stop correlates to a check or start and therefor
    /// what was the time used was for.
    /// </summary>
    public class TrackAnalyzer
    {
        /// <summary>
        /// Levels are track type (only Start or Check are stored), then logger name, then relation
        /// id, mapped to the latest timestamp.
        /// </summary>
        readonly Dictionary<TrackTypes, Dictionary<string, Dictionary<string, long>>> _timestamps = new Dictionary<TrackTypes, Dictionary<string, Dictionary<string, long>>>();
        
        /// <summary>
        /// Holds the enum names compared against the State field; the match is exact and
        /// case-sensitive, so other state text is ignored.
        /// </summary>
        private static readonly string _check = TrackTypes.Check.ToString();
        private static readonly string _start = TrackTypes.Start.ToString();
        private static readonly string _stop = TrackTypes.Stop.ToString();


        /// <summary>
        /// Handles the given control file message by updating start dictionaries or ticking check dictionaries
        /// </summary>
        public void ProcessLine(string line, LineHandler handler)
        {
            string[] components = line.Split('|');
            // A timestamp field that is not numeric makes long.Parse throw FormatException before
            // any state changes.
            long thisTime = long.Parse(components[(int) TrackInfos.Timestamp], CultureInfo.InvariantCulture); //cannot use local culture as the milliseconds received by remote tests are always in US!

            long lastUpdateTime;

            string messageTrackType = components[(int) TrackInfos.State];

            if (messageTrackType == _start)
            {
                // A repeated start for the same logger and relation overwrites the earlier time;
                // the handler gets Initial with zero.
                UpdateValue(TrackTypes.Start, components[(int) TrackInfos.Logger], components[(int) TrackInfos.Relation], thisTime, out lastUpdateTime);
                handler(TrackTypes.Initial, line, 0);
            }
            else if (messageTrackType == _check)
            {
                // This check's time is stored as the new reference either way, and the call
                // returns whether an earlier check existed. For example, with a start at 1000, a
                // check at 1250 reports Start 250, and a next check at 1400 reports Check 150.
                if (UpdateValue(TrackTypes.Check, components[(int) TrackInfos.Logger], components[(int) TrackInfos.Relation], thisTime, out lastUpdateTime))
                {
                    handler(TrackTypes.Check, line, thisTime - lastUpdateTime);
                }
                else if (FindValue(TrackTypes.Start, components[(int) TrackInfos.Logger], components[(int) TrackInfos.Relation], out lastUpdateTime))
                {
                    handler(TrackTypes.Start, line, thisTime - lastUpdateTime);
                }
                else
                    handler(TrackTypes.Unrelated, line, 0);
            }
            else if (messageTrackType == _stop)
            {
                // For example, a start at 1000, a check at 1400 and a stop at 1500 give Check 100
                // and then Start 500.
                if (FindValue(TrackTypes.Check, components[(int) TrackInfos.Logger], components[(int) TrackInfos.Relation], out lastUpdateTime))
                {
                    handler(TrackTypes.Check, line, thisTime - lastUpdateTime);
                }

                if (FindValue(TrackTypes.Start, components[(int) TrackInfos.Logger], components[(int) TrackInfos.Relation], out lastUpdateTime))
                {
                    handler(TrackTypes.Start, line, thisTime - lastUpdateTime);
                }
                else
                {
                    // Without a start the stop is Unrelated, even if a check matched above.
                    handler(TrackTypes.Unrelated, line, 0);
                }
                // The FindValue calls above created both logger levels, so these indexers cannot
                // miss. Removing the relation makes a reused id begin fresh.
                _timestamps[TrackTypes.Start][components[(int) TrackInfos.Logger]].Remove(components[(int) TrackInfos.Relation]);
                _timestamps[TrackTypes.Check][components[(int) TrackInfos.Logger]].Remove(components[(int) TrackInfos.Relation]);
            }
        }

        /// <summary>
        /// Creates missing type and logger levels on the way, so callers never hit an absent outer
        /// key. It also hands back the innermost dictionary so UpdateValue can write into it.
        /// </summary>
        private bool FindValue(TrackTypes messageTrackType, string trackerName, string trackMessageRelationId, out Dictionary<string, long> relations, out long oldValue)
        {
            Dictionary<string, Dictionary<string, long>> trackers;
            if (!_timestamps.TryGetValue(messageTrackType, out trackers)) _timestamps[messageTrackType] = trackers = new Dictionary<string, Dictionary<string, long>>();

            if (!trackers.TryGetValue(trackerName, out relations)) trackers[trackerName] = relations = new Dictionary<string, long>();

            return relations.TryGetValue(trackMessageRelationId, out oldValue);
        }

        private bool FindValue(TrackTypes messageTrackType, string trackerName, string trackMessageRelationId, out long oldValue)
        {
            Dictionary<string, long> tmp;
            return FindValue(messageTrackType, trackerName, trackMessageRelationId, out tmp, out oldValue);
        }

        /// <summary>
        /// Stores the new value in every case; when none existed, oldValue is 0 and the result is
        /// false.
        /// </summary>
        private bool UpdateValue(TrackTypes messageTrackType, string trackerName, string trackMessageRelationId, long value, out long oldValue)
        {
            Dictionary<string, long> relations;
            bool foundValue = FindValue(messageTrackType, trackerName, trackMessageRelationId, out relations, out oldValue);
            relations[trackMessageRelationId] = value;
            return foundValue;
        }
    }
}
