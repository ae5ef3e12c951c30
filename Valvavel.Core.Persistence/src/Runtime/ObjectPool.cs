using System;
using System.Collections.Concurrent;

namespace Valvavel.Core.Persistence.Runtime
{
    /// <summary>
    /// Keeps up to maxSize returned objects for reuse; Take creates a new one when none is free.
    /// </summary>
    internal class ObjectPool<T> where T : class
    {
        private readonly ConcurrentBag<T> _objects = new ConcurrentBag<T>();
        private readonly Func<T> _objectGenerator;
        private readonly int _maxSize;

        public ObjectPool(Func<T> objectGenerator, int maxSize)
        {
            if (objectGenerator == null) throw new ArgumentNullException("objectGenerator");
            _objectGenerator = objectGenerator;
            _maxSize = maxSize;
        }

        public T Take()
        {
            T item;
            return _objects.TryTake(out item) ? item : _objectGenerator();
        }

        public void Return(T item)
        {
            if (_objects.Count < _maxSize)
            {
                _objects.Add(item);
            }
        }
    }
}
