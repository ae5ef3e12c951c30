/*
 * Renders an NLog event as one pipe-separated line: UTC time as milliseconds since 1970, logger
 * name, a literal '?', sequence id, raw message, caller file and line, then the formatted message.
 * Layouts refer to it as "trackingevent".
 */
using System;
using System.Text;

using NLog;
using NLog.LayoutRenderers;

namespace VALVAVEL.Core.Diagnostics.LoggingV4.LayoutRenderers {
    [LayoutRenderer("trackingevent")]
    public class TrackingEventLayoutRenderer : LayoutRenderer {
        /// <summary>
        /// DateTime subtraction ignores Kind, so this acts as the UTC epoch; an event at 00:00:01
        /// UTC on this date renders as 1000.
        /// </summary>
        private static readonly DateTime _log4jDateBase = new DateTime(1970, 1, 1);
        protected override void Append(StringBuilder builder, LogEventInfo logEvent) {
            builder.Append(Convert.ToString((long)(logEvent.TimeStamp.ToUniversalTime() - _log4jDateBase).TotalMilliseconds, System.Globalization.CultureInfo.InvariantCulture))
                .Append('|')
                .Append(logEvent.LoggerName)
                .Append('|')
                .Append('?')
                .Append('|')
                .Append(logEvent.SequenceID)
                .Append('|')
                .Append(logEvent.Message)
                .Append('|');

            if (logEvent.HasStackTrace) {
                var f = logEvent.UserStackFrame;
                builder.Append(f.GetFileName())
                       .Append('|')
                       .Append(f.GetFileLineNumber());
            } else {
                // With no caller frame, the file and line fields stay empty, giving "||" before
                // the formatted message.
                builder.Append('|');
            }

            builder.Append('|')
                   .Append(logEvent.FormattedMessage);
        }
    }
}
