/*
 * Wraps a Dictionary and raises events around changes: Add raises adding then added, and Remove
 * and Clear raise removing then removed. Atom subscribes to these events to report child changes.
 * Reads, enumeration, CopyTo and the indexer setter pass straight through without events.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Valvavel.Core.Atoms
{
	[Serializable]
	class EventDictionary<TKey, TValue> : IDictionary<TKey, TValue>
	{
		public event EventHandler<KeyValueEventArgs<TKey, TValue>> ValueAdding;
		public event EventHandler<KeyValueEventArgs<TKey, TValue>> ValueAdded;
		public event EventHandler<KeyValueEventArgs<TKey, TValue>> ValueRemoving;
		public event EventHandler<KeyValueEventArgs<TKey, TValue>> ValueRemoved;

		readonly IDictionary<TKey, TValue> _dictionary = new Dictionary<TKey, TValue>();
		
		#region IDictionary<TKey,TValue> Members

		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
		{
			return _dictionary.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public void Add(KeyValuePair<TKey, TValue> item)
		{
			// Adding fires before insertion, so a duplicate key raises adding, the inner Add then
			// throws, and added is never raised.
			OnValueAdding(item.Key, item.Value);
			_dictionary.Add(item);
			OnValueAdded(item.Key, item.Value);
		}

		public void Clear()
		{
			// Keys and values are copied before clearing so the removed events can still report
			// each pair; both lists come from the same dictionary in matching order.
			var keys = new List<TKey>(_dictionary.Keys);
			var values = new List<TValue>(_dictionary.Values);
			if (keys.Count != values.Count)
				throw new NotSupportedException("keys.Count != values.Count");

			var count = keys.Count;
			// All removing events fire before anything is cleared, and all removed events fire
			// after.
			for (int i = 0; i < count; i++)
			{
				OnValueRemoving(keys[i], values[i]);
			}
			_dictionary.Clear();
			for (int i = 0; i < count; i++)
			{
				OnValueRemoved(keys[i], values[i]);
			}
		}

		public Boolean Contains(KeyValuePair<TKey, TValue> item)
		{
			return _dictionary.Contains(item);
		}

		public void CopyTo(KeyValuePair<TKey, TValue>[] array, Int32 arrayIndex)
		{
			_dictionary.CopyTo(array, arrayIndex);
		}

		public Boolean Remove(KeyValuePair<TKey, TValue> item)
		{
			// Both events fire even when the pair is absent and false is returned.
			OnValueRemoving(item.Key, item.Value);
			var result = _dictionary.Remove(item);
			OnValueRemoved(item.Key, item.Value);
			return result;
		}

		public Int32 Count
		{
			get { return _dictionary.Count; }
		}

		public Boolean IsReadOnly
		{
			get { return _dictionary.IsReadOnly; }
		}

		public Boolean ContainsKey(TKey key)
		{
			return _dictionary.ContainsKey(key);
		}

		public void Add(TKey key, TValue value)
		{
			OnValueAdding(key, value);
			_dictionary.Add(key, value);
			OnValueAdded(key, value);
		}

		public Boolean Remove(TKey key)
		{
			TValue value;
			// For a missing key, value stays default and both events still fire with it.
			_dictionary.TryGetValue(key, out value);
			OnValueRemoving(key, value);
			var result = _dictionary.Remove(key);
			OnValueRemoved(key, value);
			return result;
		}

		public Boolean TryGetValue(TKey key, out TValue value)
		{
			return _dictionary.TryGetValue(key, out value);
		}

		public TValue this[TKey key]
		{
			get
			{
				return _dictionary[key];
			}
			set
			{
				// Adds or replaces without raising any event.
				_dictionary[key] = value;
			}
		}

		public ICollection<TKey> Keys
		{
			get
			{
				return _dictionary.Keys;
			}
		}

		public ICollection<TValue> Values
		{
			get
			{
				return _dictionary.Values;
			}
		}
		#endregion

		protected virtual void OnValueAdding(TKey key, TValue value)
		{
			var handler = ValueAdding;
			if (handler != null) handler(this, new KeyValueEventArgs<TKey, TValue>(key, value));
		}
		protected virtual void OnValueAdded(TKey key, TValue value)
		{
			var handler = ValueAdded;
			if (handler != null) handler(this, new KeyValueEventArgs<TKey, TValue>(key, value));
		}

		protected virtual void OnValueRemoving(TKey key, TValue value)
		{
			var handler = ValueRemoving;
			if (handler != null) handler(this, new KeyValueEventArgs<TKey, TValue>(key, value));
		}

		protected virtual void OnValueRemoved(TKey key, TValue value)
		{
			var handler = ValueRemoved;
			if (handler != null) handler(this, new KeyValueEventArgs<TKey, TValue>(key, value));
		}
	}
}
