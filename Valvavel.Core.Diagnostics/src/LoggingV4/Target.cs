/*
 * Base for this library's targets using the standard dispose pattern: Dispose() and the finalizer
 * both call the overridable Dispose(bool), which does nothing here.
 */
using System;

namespace VALVAVEL.Core.Diagnostics.LoggingV4 {
    public abstract class Target : IDisposable {
        internal object Targets { get; set; }

        protected Target() { }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) {
        }

        ~Target() {
            Dispose(false);
        }
    }
}
