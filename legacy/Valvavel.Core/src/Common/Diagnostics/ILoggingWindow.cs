using NLog;

namespace Valvavel.Core.Common.Diagnostics {
    /// <summary>
    /// Spezifiziert ein Logging-Window
    /// </summary>
    public interface ILoggingWindow {
        /// <summary>
        /// Fügt einen log event zum Window hinzu.
        /// </summary>
        /// <param name="logEvent"></param>
        void Add(LogEventInfo logEvent);
    }
}
