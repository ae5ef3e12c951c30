/*
 * Declares a disposable tracking scope in which Start returns a scope and Check returns nothing.
 * The fileName and line overloads mirror the plain ones, and because the scope is IDisposable it
 * can be used in a using block.
 */
using System;

namespace VALVAVEL.Core.Diagnostics.TrackingV4
{
    public interface ITrackerScope : IDisposable
    {
        ITrackerScope Start(string message, params object[] parameters);
        ITrackerScope Start();
        void Check(string message, params object[] parameters);
        void Check();
        ITrackerScope Start(string fileName, int line, string message, params object[] parameters);
        ITrackerScope Start(string fileName, int line);
        void Check(string fileName, int line, string message, params object[] parameters);
        void Check(string fileName, int line);
    }
}
