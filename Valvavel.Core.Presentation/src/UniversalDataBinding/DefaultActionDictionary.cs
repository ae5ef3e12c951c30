using System;
using System.Collections.Generic;

namespace Valvavel.Core.Presentation.UniversalDataBinding
{
    /// <summary>
    /// Container to hold actions
    /// </summary>
    public class DefaultActionDictionary : IActionDictionary
    {
        /// <summary>
        /// The dictionary subscribes to each stored action's Changed event and re-raises it, so a
        /// single subscription to this dictionary covers changes to every contained action.
        /// </summary>
        private Dictionary<string, IUIAction> _container;
        /// <summary>
        /// Cached so the same delegate instance is added and removed on each action.
        /// </summary>
        private EventHandler<ActionChangedEventArgs> _action_Changed;

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public DefaultActionDictionary()
        {
            _container = new Dictionary<string, IUIAction>();
            _action_Changed = ActionChanged;
        }

        #region Public events
        /// <summary>
        /// Execute action to be performed
        /// </summary>
        /// <param name="actionChangedEventArgs">New changed action</param>
        protected virtual void ExecuteChanged(ActionChangedEventArgs actionChangedEventArgs)
        {
            if(Changed != null)
                Changed(this, actionChangedEventArgs);
        }

        /// <summary>
        /// Event to be triggered when dictionary is changed (some items are added or removed)
        /// </summary>
        public event EventHandler<ActionChangedEventArgs> Changed;

        #endregion

        private void ActionChanged(object sender, ActionChangedEventArgs e)
        {
            // The action's own event args are forwarded unchanged, so listeners see the action as
            // the change source.
            ExecuteChanged(e);
        }

        #region IUIActionDictionary Members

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
        public void Add(string key, IUIAction value)
        {
            // The container is updated first, so a duplicate or null key throws before the action
            // is subscribed and before any event is raised.
            _container.Add(key, value);
            value.Changed += _action_Changed;

            ExecuteChanged(new ActionChangedEventArgs(value, false));
        }

        /// <summary>
        /// Add to container new actions
        /// </summary>
        /// <param name="value">New actions</param>
        public void Add(IUIAction value)
        {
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

            IUIAction value;
            if(TryGetValue(key, out value))
            {
                result = _container.Remove(key);
                // The handler is detached only after a successful removal. A missing key leaves
                // everything untouched and raises no event.
                if(result)
                {
                    value.Changed -= _action_Changed;
                    ExecuteChanged(new ActionChangedEventArgs(value, false));
                }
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
        public bool TryGetValue(string key, out IUIAction value)
        {
            return _container.TryGetValue(key, out value);
        }

        /// <summary>
        /// Gets an <see cref="T:System.Collections.Generic.ICollection`1"/> containing the values in the <see cref="T:System.Collections.Generic.IDictionary`2"/>.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Collections.Generic.ICollection`1"/> containing the values in the object that implements <see cref="T:System.Collections.Generic.IDictionary`2"/>.
        /// </returns>
        public ICollection<IUIAction> Values
        {
            get { return _container.Values; }
        }

        /// <summary>
        /// Gets or sets the <see cref="IUIAction"/> with the specified key.
        /// </summary>
        /// <value></value>
        public IUIAction this[string key]
        {
            get { return _container[key]; }
            set 
            {
                IUIAction oldValue;
                bool contains = TryGetValue(key, out oldValue);
                _container[key] = value;
                // Setting the same instance again detaches and then re-attaches it, so it keeps
                // exactly one subscription.
                if(contains && oldValue != null)
                    oldValue.Changed -= _action_Changed;
                value.Changed += _action_Changed;

                // The second argument is true when the key already existed and false for a new
                // key.
                ExecuteChanged(new ActionChangedEventArgs(value, contains));
            }
        }

        #endregion

        #region ICollection<KeyValuePair<string, IUIAction>> Members

        /// <summary>
        /// Adds an item to the <see cref="T:System.Collections.Generic.ICollection`1"/>.
        /// </summary>
        /// <param name="item">The object to add to the <see cref="T:System.Collections.Generic.ICollection`1"/>.</param>
        /// <exception cref="T:System.NotSupportedException">
        /// The <see cref="T:System.Collections.Generic.ICollection`1"/> is read-only.
        /// </exception>
        public void Add(KeyValuePair<string, IUIAction> item)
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
            List<IUIAction> removed = new List<IUIAction>(_container.Values);
            _container.Clear();
            foreach(IUIAction value in removed)
            {
                if(value == null)
                    continue;
                value.Changed -= _action_Changed;
                ExecuteChanged(new ActionChangedEventArgs(value, false));
            }
        }

        /// <summary>
        /// Determines whether the <see cref="T:System.Collections.Generic.ICollection`1"/> contains a specific value.
        /// </summary>
        /// <returns>
        /// true if <paramref name="item"/> is found in the <see cref="T:System.Collections.Generic.ICollection`1"/>; otherwise, false.
        /// </returns>
        /// <param name="item">The object to locate in the <see cref="T:System.Collections.Generic.ICollection`1"/>.</param>
        public bool Contains(KeyValuePair<string, IUIAction> item)
        {
            // Interface-typed == compares references, so only the identical action instance under
            // that key matches.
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
        public void CopyTo(KeyValuePair<string, IUIAction>[] array, int arrayIndex)
        {
            if(array == null)
                throw new ArgumentNullException("array");
            if(arrayIndex < 0)
                throw new ArgumentOutOfRangeException("index must be possitive");
            if(array.Rank > 1)
                throw new ArgumentException("array is multidimensional");
            int len = array.Length;
            if(arrayIndex > len)
                throw new ArgumentException("index is larger than array size");
            // Example: with a length 4 array, index 2 and Count 3, 2 + 3 = 5 > 4, so this throws
            // before anything is copied.
            if(arrayIndex + Count > len)
                throw new ArgumentException("Copy will overlflow array");

            foreach(KeyValuePair<string, IUIAction> kvp in _container)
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
        public bool Remove(KeyValuePair<string, IUIAction> item)
        {
            if(!Contains(item))
                return false;

            // Goes through Remove(string), so the action's handler is detached and Changed is
            // raised.
            return Remove(item.Key);
        }

        #endregion

        #region IEnumerable<KeyValuePair<string, IUIAction>> Members

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Collections.Generic.IEnumerator`1"/> that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator<KeyValuePair<string, IUIAction>> GetEnumerator()
        {
            return _container.GetEnumerator();
        }

        #endregion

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

        #endregion
    }
}
