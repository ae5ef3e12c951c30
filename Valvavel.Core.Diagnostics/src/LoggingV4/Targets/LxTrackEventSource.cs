/*
 * Publishes events under the source name LxTrackEventSource through the shared static Log
 * instance: four leveled message events with function, file and line, plus event 5 carrying an
 * image base and name.
 */
using VALVAVEL.Core.Diagnostics.LoggingV4;
using System.Diagnostics.Tracing;

namespace VALVAVEL.Core.Diagnostics.LoggingV4.Targets {
    [EventSource(Name = "LxTrackEventSource")]
    internal sealed class LxTrackEventSource : EventSource {
        public static LxTrackEventSource Log = new LxTrackEventSource();

        [Event(1, Level = EventLevel.Error)]
        public void Error(string message, string func, string file, int line) {
            // Null function and file become empty strings; the message is passed as given.
            WriteEvent(1, message, func ?? "", file ?? "", line);
        }
        [Event(2, Level = EventLevel.Warning)]
        public void Warning(string message, string func, string file, int line) {
            WriteEvent(2, message, func ?? "", file ?? "", line);
        }
        [Event(3, Level = EventLevel.Informational)]
        public void Informational(string message, string func, string file, int line) {
            WriteEvent(3, message, func ?? "", file ?? "", line);
        }
        [Event(4, Level = EventLevel.Verbose)]
        public void Verbose(string message, string func, string file, int line) {
            WriteEvent(4, message, func ?? "", file ?? "", line);
        }
        /// <summary>
        /// Without an Event attribute, EventSource takes the ID from method order, so this fifth
        /// method is event 5, matching WriteEvent(5).
        /// </summary>
        public void Load(long ImageBase, string Name) {
            WriteEvent(5, ImageBase, Name);
        }
   }
}
