using System;
using System.Collections.Generic;

namespace Valvavel.Core.Presentation.UniversalDataBinding
{
	/// <summary>
	/// Container to hold bindings
	/// </summary>
	class DefaultBindingDictionary : IBindingDictionary
	{
		/// <summary>
		/// Keys are binding names. Add(IBinding) uses value.Name as the key, so a binding can only
		/// be looked up by the name it was created with.
		/// </summary>
		private Dictionary<string, IBinding> _container;

		/// <summary>
		/// Starts empty. No Changed event is raised until the first Add, indexer set or Remove.
		/// </summary>
		public DefaultBindingDictionary()
	    {
            _container = new Dictionary<string, IBinding>();
        }

	    #region Public events

        /// <summary>
        /// Execute binding updates to be performed
        /// </summary>
        /// <param name="bindingsChangedEventArgs">New changed bind</param>
        protected virtual void ExecuteChanged(BindingsChangedEventArgs bindingsChangedEventArgs)
        {
            // With no subscribers nothing happens, so changes made before the runtime attaches are
            // not replayed to it.
            if(Changed != null)
                Changed(this, bindingsChangedEventArgs);
        }

        /// <summary>
        /// Event to be triggered when dictionary is changed (some items are added or removed)
        /// </summary>
		public event EventHandler<BindingsChangedEventArgs> Changed;

        #endregion Public events

        #region IBindingDictionary Members

	    /// <summary>
	    /// Adds an element with the provided key and value to the <see cref="T:System.Collections.Generic.IDictionary`2"/>.
	    /// </summary>
	    /// <param name="key">The value to use as the key of the element to add.</param>
	    /// <param name="value">The value to use as the value of the element to add.</param>
	    /// <exception cref="T:System.ArgumentNullException">
	    /// <paramref name="key"/> is null.
	    /// </exception>
	    /// <exception cref="T:System.ArgumentException">
	    /// An element with the same key already exists in the <see cref="T:System.Collections.Generic.IDictionary`2"/>.
	    /// </exception>
	    /// <exception cref="T:System.NotSupportedException">
	    /// The <see cref="T:System.Collections.Generic.IDictionary`2"/> is read-only.
	    /// </exception>
        public void Add(string key, IBinding value)
        {
            // The container is updated before Changed is raised, so a listener that reads the
            // dictionary already sees the new binding. A duplicate or null key throws here, and no
            // event is raised.
            _container.Add(key, value);

            ExecuteChanged(new BindingsChangedEventArgs(value, false));
        }

        /// <summary>
        /// Add to container new binds
        /// </summary>
        /// <param name="value">New binds</param>
        public void Add(IBinding value)
        {
            // A null binding is rejected here, before value.Name is read, so the caller gets
            // ArgumentNullException for the binding itself.
            if(value == null)
                throw new ArgumentNullException("value");
            
            Add(value.Name, value);
        }

	    /// <summary>
	    /// Determines whether the <see cref="T:System.Collections.Generic.IDictionary`2"/> contains an element with the specified key.
	    /// </summary>
	    /// <returns>
	    /// true if the <see cref="T:System.Collections.Generic.IDictionary`2"/> contains an element with the key; otherwise, false.
	    /// </returns>
	    /// <param name="key">The key to locate in the <see cref="T:System.Collections.Generic.IDictionary`2"/>.</param>
	    /// <exception cref="T:System.ArgumentNullException">
	    /// <paramref name="key"/> is null.
	    /// </exception>
        public bool ContainsKey(string key)
        {
            return _container.ContainsKey(key);
        }

	    /// <summary>
	    /// Gets an <see cref="T:System.Collections.Generic.ICollection`1"/> containing the keys of the <see cref="T:System.Collections.Generic.IDictionary`2"/>.
	    /// </summary>
	    /// <returns>
	    /// An <see cref="T:System.Collections.Generic.ICollection`1"/> containing the keys of the object that implements <see cref="T:System.Collections.Generic.IDictionary`2"/>.
	    /// </returns>
	    public ICollection<string> Keys
	    {
            get { return _container.Keys; }
        }

	    /// <summary>
	    /// Removes the element with the specified key from the <see cref="T:System.Collections.Generic.IDictionary`2"/>.
	    /// </summary>
	    /// <returns>
	    /// true if the element is successfully removed; otherwise, false.  This method also returns false if <paramref name="key"/> was not found in the original <see cref="T:System.Collections.Generic.IDictionary`2"/>.
	    /// </returns>
	    /// <param name="key">The key of the element to remove.</param>
	    /// <exception cref="T:System.ArgumentNullException">
	    /// <paramref name="key"/> is null.
	    /// </exception>
	    /// <exception cref="T:System.NotSupportedException">
	    /// The <see cref="T:System.Collections.Generic.IDictionary`2"/> is read-only.
	    /// </exception>
        public bool Remove(string key)
        {
            bool result = false;

		    IBinding value;
            // An absent key returns false without raising Changed, so removing a name twice
            // notifies only once.
            if(TryGetValue(key, out value))
            {
                result = _container.Remove(key);
                // Removal passes true as the second argument, where Add and the indexer pass
                // false. The event carries the removed binding, not null.
                ExecuteChanged(new BindingsChangedEventArgs(value, true));
            }

            return result;
        }

	    /// <summary>
	    /// Gets the value associated with the specified key.
	    /// </summary>
	    /// <returns>
	    /// true if the object that implements <see cref="T:System.Collections.Generic.IDictionary`2"/> contains an element with the specified key; otherwise, false.
	    /// </returns>
	    /// <param name="key">The key whose value to get.</param>
	    /// <param name="value">When this method returns, the value associated with the specified key, if the key is found; otherwise, the default value for the type of the <paramref name="value"/> parameter. This parameter is passed uninitialized.</param>
	    /// <exception cref="T:System.ArgumentNullException">
	    /// <paramref name="key"/> is null.
	    /// </exception>
        public bool TryGetValue(string key, out IBinding value)
        {
            return _container.TryGetValue(key, out value);
        }

	    /// <summary>
	    /// Gets an <see cref="T:System.Collections.Generic.ICollection`1"/> containing the values in the <see cref="T:System.Collections.Generic.IDictionary`2"/>.
	    /// </summary>
	    /// <returns>
	    /// An <see cref="T:System.Collections.Generic.ICollection`1"/> containing the values in the object that implements <see cref="T:System.Collections.Generic.IDictionary`2"/>.
	    /// </returns>
	    public ICollection<IBinding> Values
	    {
            get { return _container.Values; }
        }

	    /// <summary>
	    /// Gets or sets the <see cref="IBinding"/> with the specified key.
	    /// </summary>
	    /// <value></value>
        public IBinding this[string key]
        {
	        get { return _container[key]; }
	        set 
            {
		        // This inserts or replaces. Changed is raised with false in both cases, so
		        // listeners cannot tell a replacement from a first insert.
		        _container[key] = value;
                ExecuteChanged(new BindingsChangedEventArgs(value, false));
            }
        }

        #endregion IBindingDictionary Members

        #region ICollection<KeyValuePair<string, IBinding>> Members

	    /// <summary>
	    /// Adds an item to the <see cref="T:System.Collections.Generic.ICollection`1"/>.
	    /// </summary>
	    /// <param name="item">The object to add to the <see cref="T:System.Collections.Generic.ICollection`1"/>.</param>
	    /// <exception cref="T:System.NotSupportedException">
	    /// The <see cref="T:System.Collections.Generic.ICollection`1"/> is read-only.
	    /// </exception>
        public void Add(KeyValuePair<string, IBinding> item)
        {
            Add(item.Key, item.Value);
        }

	    /// <summary>
	    /// Removes all items from the <see cref="T:System.Collections.Generic.ICollection`1"/>.
	    /// </summary>
	    /// <exception cref="T:System.NotSupportedException">
	    /// The <see cref="T:System.Collections.Generic.ICollection`1"/> is read-only.
	    /// </exception>
        public void Clear()
        {
            List<IBinding> removed = new List<IBinding>(_container.Values);
            _container.Clear();
            foreach(IBinding binding in removed)
                ExecuteChanged(new BindingsChangedEventArgs(binding, true));
        }

	    /// <summary>
	    /// Determines whether the <see cref="T:System.Collections.Generic.ICollection`1"/> contains a specific value.
	    /// </summary>
	    /// <returns>
	    /// true if <paramref name="item"/> is found in the <see cref="T:System.Collections.Generic.ICollection`1"/>; otherwise, false.
	    /// </returns>
	    /// <param name="item">The object to locate in the <see cref="T:System.Collections.Generic.ICollection`1"/>.</param>
        public bool Contains(KeyValuePair<string, IBinding> item)
        {
            // Interface-typed == compares references, so a pair matches only when it holds the
            // same IBinding instance stored under that key.
            return ContainsKey(item.Key) && (_container[item.Key] == item.Value);
        }

	    /// <summary>
        /// Copies the elements of the <see cref="T:System.Collections.Generic.ICollection`1"/> to an <see cref="T:System.Array"/>, starting at a particular array index.
        /// </summary>
        /// <param name="array">The one-dimensional <see cref="T:System.Array"/> that is the destination of the elements copied from <see cref="T:System.Collections.Generic.ICollection`1"/>. The <see cref="T:System.Array"/> must have zero-based indexing.</param>
        /// <param name="arrayIndex">The zero-based index in <paramref name="array"/> at which copying begins.</param>
        /// <exception cref="T:System.ArgumentNullException">
        /// 	<paramref name="array"/> is null.
        /// </exception>
        /// <exception cref="T:System.ArgumentOutOfRangeException">
        /// 	<paramref name="arrayIndex"/> is less than 0.</exception>
        /// <exception cref="T:System.ArgumentException">
        /// 	<paramref name="array"/> is multidimensional.
        /// -or-
        /// <paramref name="array"/> does not have zero-based indexing.
        /// -or-
        /// <paramref name="arrayIndex"/> is equal to or greater than the length of <paramref name="array"/>.
        /// -or-
        /// The number of elements in the source <see cref="T:System.Collections.Generic.ICollection`1"/> is greater than the available space from <paramref name="arrayIndex"/> to the end of the destination <paramref name="array"/>.
        /// -or-
        /// Type <paramref name="T"/> cannot be cast automatically to the type of the destination <paramref name="array"/>.
        /// </exception>
        public void CopyTo(KeyValuePair<string, IBinding>[] array, int arrayIndex)
        {
            if(array == null)
                throw new ArgumentNullException("array");
            // The order of checks matters: the Rank test must run before array.Length is used as a
            // one-dimensional size.
            if(arrayIndex < 0)
                throw new ArgumentOutOfRangeException("index must be possitive");
            if(array.Rank > 1)
                throw new ArgumentException("array is multidimensional");
            int len = array.Length;
            // An arrayIndex equal to the length passes this test and is accepted only when the
            // dictionary is empty.
            if(arrayIndex > len)
                throw new ArgumentException("index is larger than array size");
            // Example: with a length 5 array, index 3 and Count 3, 3 + 3 = 6 > 5, so this throws
            // before any element is written and the array stays untouched.
            if(arrayIndex + Count > len)
                throw new ArgumentException("Copy will overlflow array");

            // Elements are written in the dictionary's own enumeration order, not sorted by name.
            foreach(KeyValuePair<string, IBinding> kvp in _container)
                array[arrayIndex++] = kvp;
        }

	    /// <summary>
	    /// Gets the number of elements contained in the <see cref="T:System.Collections.Generic.ICollection`1"/>.
	    /// </summary>
	    /// <returns>
	    /// The number of elements contained in the <see cref="T:System.Collections.Generic.ICollection`1"/>.
	    /// </returns>
	    public int Count
	    {
            get { return _container.Count; }
        }

	    /// <summary>
	    /// Gets a value indicating whether the <see cref="T:System.Collections.Generic.ICollection`1"/> is read-only.
	    /// </summary>
	    /// <returns>
	    /// true if the <see cref="T:System.Collections.Generic.ICollection`1"/> is read-only; otherwise, false.
	    /// </returns>
	    public bool IsReadOnly
	    {
            get { return true; }
        }

	    /// <summary>
	    /// Removes the first occurrence of a specific object from the <see cref="T:System.Collections.Generic.ICollection`1"/>.
	    /// </summary>
	    /// <returns>
	    /// true if <paramref name="item"/> was successfully removed from the <see cref="T:System.Collections.Generic.ICollection`1"/>; otherwise, false. This method also returns false if <paramref name="item"/> is not found in the original <see cref="T:System.Collections.Generic.ICollection`1"/>.
	    /// </returns>
	    /// <param name="item">The object to remove from the <see cref="T:System.Collections.Generic.ICollection`1"/>.</param>
	    /// <exception cref="T:System.NotSupportedException">
	    /// The <see cref="T:System.Collections.Generic.ICollection`1"/> is read-only.
	    /// </exception>
        public bool Remove(KeyValuePair<string, IBinding> item)
        {
            // Removes by key only when the stored binding is the very instance in item. A
            // different binding under the same name is left in place.
            if(!Contains(item))
                return false;

            return Remove(item.Key);
        }

        #endregion ICollection<KeyValuePair<string, IBinding>> Members

        #region IEnumerable<KeyValuePair<string, IBinding>> Members

	    /// <summary>
	    /// Returns an enumerator that iterates through the collection.
	    /// </summary>
	    /// <returns>
	    /// A <see cref="T:System.Collections.Generic.IEnumerator`1"/> that can be used to iterate through the collection.
	    /// </returns>
	    public IEnumerator<KeyValuePair<string, IBinding>> GetEnumerator()
	    {
            return _container.GetEnumerator();
        }

        #endregion IEnumerable<KeyValuePair<string, IBinding>> Members

        #region IEnumerable Members

	    /// <summary>
	    /// Returns an enumerator that iterates through a collection.
	    /// </summary>
	    /// <returns>
	    /// An <see cref="T:System.Collections.IEnumerator"/> object that can be used to iterate through the collection.
	    /// </returns>
	    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
	    {
	        return _container.GetEnumerator();
	    }

	    #endregion IEnumerable Members
    }
}
