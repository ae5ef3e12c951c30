using System;

namespace Valvavel.Core.Common
{
    /// <summary>
    /// Makes an instance the Current one of its type on this thread until the scope is disposed;
    /// scopes nest, and disposing one makes the enclosing instance Current again.
    /// </summary>
    public sealed class Scope<T> : IDisposable where T : class
    {
        [ThreadStatic]
        private static Scope<T> _head;

        private readonly T _instance;
        private readonly Scope<T> _parentScope;
        private readonly bool _ownsInstance;
        private bool _disposed;

        /// <param name="instance">The instance that becomes Current.</param>
        /// <param name="ownsInstance">When true, disposing the scope disposes the instance.</param>
        public Scope(T instance, bool ownsInstance)
        {
            _instance = instance;
            _ownsInstance = ownsInstance;
            _parentScope = _head;
            _head = this;
        }

        /// <summary>
        /// The instance of the innermost scope of this thread, or null.
        /// </summary>
        public static T Current
        {
            get { return _head != null ? _head._instance : null; }
        }

        /// <summary>
        /// The instance of the enclosing scope, or null.
        /// </summary>
        public T Parent
        {
            get { return _parentScope != null ? _parentScope._instance : null; }
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            if (_head == this)
            {
                _head = _parentScope;
            }

            if (_ownsInstance)
            {
                var disposable = _instance as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
        }
    }
}
