/*
 * Declares a per-line callback that receives a TrackTypes value, the line text and an elapsed
 * count, together with enums naming the fields and kinds of a tracked line.
 */
namespace VALVAVEL.Core.Diagnostics.TrackingV4
{
    public delegate void LineHandler(TrackTypes referencedLineType, string line, long elapsed);

    public enum TrackInfos
    {
        Timestamp,
        Logger,
        ThreadId,
        SequenceId,
        Relation,
        Scope,
        File,
        Line,
        State,
        Message
    }

    public enum TrackTypes
    {
        Initial,
        Unrelated,
        Start,
        Check,
        Stop
    }
}
