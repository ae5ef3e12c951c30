using System.Globalization;
using LogEventInfo = NLog.LogEventInfo;
using VALVAVEL.Core.Diagnostics.LoggingV4;

namespace VALVAVEL.Core.Diagnostics.TrackingV4
{
    /// <summary>
    /// A logger that writes track events. Each event's message holds the fields that TrackInfos
    /// names after the ${trackingevent} layout's own four: relation|scope|file|line|state|message.
    /// </summary>
    public class Track : Logger, ITracker
    {
        public ITracker Start(string id, string message, params object[] parameters) { return Write(TrackTypes.Start, null, 0, id, string.Empty, message, parameters); }
        public ITracker Start(string id) { return Start(id, string.Empty); }
        public ITracker Start<T>(string message, params object[] parameters) { return Start(typeof(T).FullName, message, parameters); }
        public ITracker Start<T>() { return Start(typeof(T).FullName); }
        public ITracker Check(string id, string message, params object[] parameters) { return Write(TrackTypes.Check, null, 0, id, string.Empty, message, parameters); }
        public ITracker Check(string id) { return Check(id, string.Empty); }
        public ITracker Check<T>(string message, params object[] parameters) { return Check(typeof(T).FullName, message, parameters); }
        public ITracker Check<T>() { return Check(typeof(T).FullName); }
        public void Stop(string id, string message, params object[] parameters) { Write(TrackTypes.Stop, null, 0, id, string.Empty, message, parameters); }
        public void Stop(string id) { Stop(id, string.Empty); }
        public void Stop<T>(string message, params object[] parameters) { Stop(typeof(T).FullName, message, parameters); }
        public void Stop<T>() { Stop(typeof(T).FullName); }

        public ITracker Start(string fileName, int line, string id, string message, params object[] parameters) { return Write(TrackTypes.Start, fileName, line, id, string.Empty, message, parameters); }
        public ITracker Start(string fileName, int line, string id) { return Start(fileName, line, id, string.Empty); }
        public ITracker Check(string fileName, int line, string id, string message, params object[] parameters) { return Write(TrackTypes.Check, fileName, line, id, string.Empty, message, parameters); }
        public ITracker Check(string fileName, int line, string id) { return Check(fileName, line, id, string.Empty); }
        public void Stop(string fileName, int line, string id, string message, params object[] parameters) { Write(TrackTypes.Stop, fileName, line, id, string.Empty, message, parameters); }
        public void Stop(string fileName, int line, string id) { Stop(fileName, line, id, string.Empty); }

        internal ITracker Write(TrackTypes state, string fileName, int line, string id, string scope, string message, object[] parameters)
        {
            // Every track event is logged at Info, whatever its state; when Info is off nothing is
            // formatted, but this is still returned for chaining.
            if (IsInfoEnabled)
            {
                // Without arguments the message is used as is, so braces in it are never taken as
                // format items.
                string text = parameters == null || parameters.Length == 0 ? message : string.Format(CultureInfo.InvariantCulture, message, parameters);
                Log(new LogEventInfo(NLog.LogLevel.Info, Name,
                    string.Join("|", id, scope, fileName, fileName == null ? null : (object) line, state, text)));
            }
            return this;
        }
    }
}
