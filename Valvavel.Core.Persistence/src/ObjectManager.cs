using System;
using Valvavel.Core.Persistence.Runtime;

namespace Valvavel.Core.Persistence {

    /// <typeparam name="T">Base type of result set</typeparam>
    public abstract class ObjectManager<T, TMapper> : IObjectManager, IDisposable
        where T : class
        where TMapper : IMapper {
        private TMapper _mapper;
        private bool _disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectManager{T, TMapper}"/> 
        /// </summary>
        protected ObjectManager(TMapper mapper) {
            // TMapper may be a value type, so a default instance is refused as well as null.
            if (mapper == null || mapper.Equals(default(TMapper))) {
                throw new ArgumentNullException("mapper");
            }
            _mapper = mapper;
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the unmanaged resources used by the system and optionally releases the managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing) {
            if (disposing) {
                // Free language managed objects
                if (_mapper != null && !_mapper.Equals(default(TMapper))) {
                    _mapper.Dispose();
                    // Clearing the field makes a repeated Dispose call skip the mapper.
                    _mapper = default(TMapper);
                }
            }
            // Set on both paths, so every later member access throws ObjectDisposedException.
            _disposed = true;
        }

        private void CheckIfObjectIsDisposed() {
            if (_disposed) {
                throw new ObjectDisposedException(GetType().ToString());
            }
        }

        ~ObjectManager() {
            // Passes false so the finalizer never touches the mapper.
            Dispose(false);
        }

        public Type EntityType {
            get {
                CheckIfObjectIsDisposed();
                return typeof(T);
            }
        }

        IMapper IObjectManager.Mapper {
            get {
                CheckIfObjectIsDisposed();
                return _mapper;
            }
        }
        /// <summary>
        /// Mapper instance associated with ObjectManager
        /// </summary>
        public TMapper Mapper {
            get {
                CheckIfObjectIsDisposed();
                return _mapper;
            }
        }

        public IEntityContext Context {
            get {
                CheckIfObjectIsDisposed();
                // The check runs first, so the cleared mapper field is never dereferenced after
                // disposal.
                return _mapper.Context;
            }
        }
    }
}
