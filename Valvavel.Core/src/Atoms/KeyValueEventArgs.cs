namespace Valvavel.Core.Atoms
{
    using System;

    /// <summary>
    /// Provides event data holding a key and a value.
    /// </summary>
    /// <typeparam name="TKey">The type of the key.</typeparam>
    /// <typeparam name="TValue">The type of the value.</typeparam>
    public class KeyValueEventArgs<TKey, TValue> : EventArgs
    {
        private readonly TValue _value;
        private readonly TKey _key;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Valvavel.Core.Atoms.KeyValueEventArgs`2"/> class.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public KeyValueEventArgs(TKey key, TValue value)
        {
            _value = value;
            _key = key;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        public TValue Value
        {
            get { return _value; }
        }

        /// <summary>
        /// Gets the key.
        /// </summary>
        public TKey Key
        {
            get { return _key; }
        }
    }
}
