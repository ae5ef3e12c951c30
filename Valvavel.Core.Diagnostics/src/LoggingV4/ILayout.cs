using System;
using NLog;

namespace VALVAVEL.Core.Diagnostics.LoggingV4
{
    /// <summary>
    /// Contract for rendering a LogEventInfo to text. NeedsStackTrace returns an int, not a flag,
    /// and PopulateLayouts takes an untyped object.
    /// </summary>
    public interface ILayout
    {
        /// <summary>
        /// Renders the message for log entry.
        /// </summary>
        /// <param name="logEvent">The log event structure containing the data about the log event.</param>
        /// <returns>The rendered message.</returns>
        string GetFormattedMessage(LogEventInfo logEvent);

        /// <summary>
        /// Gets a value which specifies whether the stack trace is required.
        /// </summary>
        int NeedsStackTrace();

        /// <summary>
        /// Gets a value indicating whether the layout is volatile.
        /// </summary>
        bool IsVolatile();

        /// <summary>
        /// Pre-calculates any layout-specific data, using the specified logEvent into the type.
        /// </summary>
        /// <param name="logEvent">The log event structure containing the data about the log event.</param>
        void Precalculate(LogEventInfo logEvent);

        /// <summary>
        /// Initializes the layout.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Closes the layout.
        /// </summary>
        void Close();

        /// <summary>
        /// Populates the layout.
        /// </summary>
        void PopulateLayouts(Object layouts);

    }
}
