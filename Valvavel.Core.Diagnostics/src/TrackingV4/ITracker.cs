/*
 * Declares a tracker with Start, Check and Stop operations. Start and Check return an ITracker, so
 * calls can be chained, while Stop returns void. Each operation is keyed by an id string or by a
 * type argument T, with an optional message and format parameters.
 */
namespace VALVAVEL.Core.Diagnostics.TrackingV4
{
    public interface ITracker
    {
        ITracker Start(string id, string message, params object[] parameters);
        ITracker Start(string id);
        /// <summary>
        /// The generic overloads take a type argument in place of the id string.
        /// </summary>
        ITracker Start<T>(string message, params object[] parameters);
        ITracker Start<T>();
        ITracker Check(string id, string message, params object[] parameters);
        ITracker Check(string id);
        ITracker Check<T>(string message, params object[] parameters);
        ITracker Check<T>();
        void Stop(string id, string message, params object[] parameters);
        void Stop(string id);
        void Stop<T>(string message, params object[] parameters);
        void Stop<T>();

        /// <summary>
        /// These overloads also take a file name and a line number before the id.
        /// </summary>
        ITracker Start(string fileName, int line, string id, string message, params object[] parameters);
        ITracker Start(string fileName, int line, string id);

        ITracker Check(string fileName, int line, string id, string message, params object[] parameters);
        ITracker Check(string fileName, int line, string id);

        void Stop(string fileName, int line, string id, string message, params object[] parameters);
        void Stop(string fileName, int line, string id);
    }
}
