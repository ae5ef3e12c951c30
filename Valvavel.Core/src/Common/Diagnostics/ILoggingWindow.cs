/*
 * Accepts NLog LogEventInfo entries, one call per event.
 */
using NLog;

namespace Valvavel.Core.Common.Diagnostics
{
    public interface ILoggingWindow
    {
        void Add(LogEventInfo logEvent);
    }
}
