/*
 * Models a tree of named atoms, each holding an AtomValue and a dictionary of child atoms,
 * addressed by slash-separated paths such as "a/b/c". The indexer, TryGetValue, ContainsKey and
 * Remove split a path with ExpandKeys and walk the child dictionaries one segment at a time. Every
 * add or remove on a child dictionary becomes atom events. Each On* method raises its own handler
 * and then the same method on its parent, so one change is reported at this atom and at every
 * ancestor up to the root. Subclasses supply the storage behind Value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Valvavel.Core.Atoms
{
	[Serializable]
	[DebuggerTypeProxy(typeof(AtomDebugView))]
	[DebuggerDisplay("Key = {Key}; HasValue = {HasValue}; Value = {Value.GetValueOrDefault()}; Atoms.Count = {Atoms.Keys.Count}")]
	public abstract class Atom : IAtom
	{
		/// <summary>
		/// Set at construction; AssignValueToExistingAtom rewrites it on children that move to a
		/// replacement atom.
		/// </summary>
		private Atom _parent;
		/// <summary>
		/// Child atoms keyed by a single path segment; its add and remove events drive this atom's
		/// events.
		/// </summary>
		private readonly EventDictionary<String, IAtom> _atoms = new EventDictionary<string, IAtom>();

		/// <summary>
		/// A null parent makes this a root atom, where event bubbling stops; the subscriptions turn
		/// every Add, Remove and Clear on the children into atom events.
		/// </summary>
		protected Atom(Atom parent)
		{
			_parent = parent;
			_atoms.ValueAdded += _atoms_ValueAdded;
			_atoms.ValueAdding += _atoms_ValueAdding;
			_atoms.ValueRemoved += _atoms_ValueRemoved;
			_atoms.ValueRemoving += _atoms_ValueRemoving;
		}

		/// <summary>
		/// A dictionary for the child atoms
		/// </summary>
		public IDictionary<String, IAtom> Atoms
		{
			get
			{
				return _atoms;
			}
		}

		/// <summary>
		/// Gets a value indicating the state of the underlying value.
		/// </summary>
		/// <value><c>true</c> if this instance has value; otherwise, <c>false</c>.</value>
		/// <exception cref="InvalidOperationException">If the Atom does not have a value.</exception>
		public ValueState HasValue
		{
			get
			{
				// Throws instead of reporting a state when no AtomValue is attached.
				if (this.Value is null) throw new InvalidOperationException("ValueIsNull");
				return this.Value.HasValue;
			}
		}



		/// <summary>
		/// Gets an AtomValue object by key.
		/// <list type="">If an atom does not exist, the method will create a new one and also all non-existing parent atoms if any.</list>
		/// <list type="">If Set is called with a key, which does not exist yet, a new AtomValue object will be created for the given path in this atom.
		/// All not exisiting parent atoms will be created too.</list>
		/// <list type="">If Set is called with a key, which does exist, its value will be updated. If the value is null, it will be cleared.</list>
		/// </summary>
		public AtomValue this[String key]
		{
			// A missing segment gets a new empty atom that refers to its parent, but nothing here
			// adds it to atom.Atoms. Reading a missing path such as "x/y" therefore leaves the
			// tree unchanged and returns the value of the last temporary atom.
			get
			{
				if (key == null) throw new ArgumentNullException("key");

				var atom = (IAtom)this;
				foreach (var k in ExpandKeys(key))
				{
					IAtom output;
					if (!atom.Atoms.TryGetValue(k, out output))
					{
						output = AtomTypeHelper.CreateEmptyAtom(k, atom);
					}
					atom = output;
				}
				return atom.Value;
			}
			// Existing intermediate atoms are only passed through, and only the last segment is
			// assigned. For "a/b" with "a" present and "b" missing, "a" is found and is not last,
			// so the walk moves on; "b" is missing and last, so CreateNewAtom adds a typed atom
			// under "a".
			set
			{
				if (key == null) throw new ArgumentNullException("key");

				var atom = (IAtom)this;
				var i = 0;
				var keys = ExpandKeys(key);
				var localCount = keys.Length;
				foreach (var k in keys)
				{
					i++;
					var isLastKey = i == localCount;
					IAtom output;
					if (!atom.Atoms.TryGetValue(k, out output))
					{
						// Assigning null to a path that does not exist yet creates nothing and
						// stops at the first missing segment.
						if (value is null)
							return;
						output = CreateNewAtom(atom, k, value, isLastKey);
					}
					else if (isLastKey)
					{
						// An existing last atom is updated in place, or replaced, by
						// AssignValueToExistingAtom.
						AssignValueToExistingAtom(output, k, value);
					}
					
					atom = output;
				}
			}
		}

		public String Key
		{
			get
			{
				if (this.Value is null) throw new InvalidOperationException("ValueIsNull");
				return this.Value.Key;
			}
			set
			{
				if (this.Value is null) throw new InvalidOperationException("ValueIsNull");
				this.Value.Key = value;
			}
		}

		public IAtom Parent
		{
			get
			{
				return _parent;
			}
		}

		public Type ValueType
		{
			get
			{
				return Value.ValueType;
			}
		}

		public Boolean ContainsKey(String key)
		{
			if (key == null) throw new ArgumentNullException("key");
			return TryGetValue(key, out var _);
		}

		public Boolean Remove(String key)
		{
			if (key == null) throw new ArgumentNullException("key");

			IAtom atom;
			if (TryGetValue(key, out atom))
			{
				// Descendants are cleared depth first, so the deepest children raise their
				// removing and removed events before this atom leaves its parent.
				RemoveChildren(atom);

				IAtom atomParent = atom.Parent;
				// An atom with no parent cannot be detached, so the result is false even though
				// its children were already cleared.
				if (atomParent != null)
				{
					atomParent.Atoms.Remove(atom.Key);
					return true;
				}
			}
			return false;
		}

		public Boolean TryGetValue(String key, out IAtom atom)
		{		
			if (key == null) throw new ArgumentNullException("key");

			var keys = ExpandKeys(key);
			var currentAtom = (IAtom)this;
			foreach (var k in keys)
			{
				// The out argument replaces currentAtom, so each step descends one level; a
				// missing segment ends the search with a null atom.
				if (!currentAtom.Atoms.TryGetValue(k, out currentAtom))
				{
					atom = null;
					return false;
				}
			}

			atom = currentAtom;
			return true;
		}


		protected static String[] ExpandKeys(String key)
		{
			if (key == null) throw new ArgumentNullException("key");
			// Splits on '/', so "a/b" gives two segments and "a//b" gives an empty middle segment
			// that is looked up like any other key.
			return key.Split(AtomEnvironment.PathSeparator);
		}

		/// <summary>
		/// Creates a new IAtom and adds it to the current atom
		/// </summary>
		/// <param name="current"></param>
		/// <param name="key"></param>
		/// <param name="value"></param>
		/// <param name="isLastKey"></param>
		/// <returns></returns>
		private static IAtom CreateNewAtom(IAtom current, String key, AtomValue value, Boolean isLastKey)
		{
			// Only the last segment carries the value, in an atom typed by value.ValueType;
			// intermediate segments get empty Object atoms.
			var output = isLastKey
			             	? AtomTypeHelper.CreateGenericAtom(value.ValueType, key, value, current)
			             	: AtomTypeHelper.CreateEmptyAtom(key, current);
			// Adding raises the add events on current and, through the parent chain, on its
			// ancestors.
			current.Atoms.Add(key, output);

			if (isLastKey)
			{
				// Add now all parentchild relations for all temporary atoms
				AtomTypeHelper.AddParentChildRelationForTemporaryAtoms(current);
			}
			
			return output;
		}

		/// <summary>
		/// Removes the children.
		/// </summary>
		/// <param name="parentAtom">The parent atom.</param>
		private static void RemoveChildren(IAtom parentAtom)
		{
			// Recurses only into children that have children of their own; each Clear raises
			// removing events for all entries before emptying, and removed events afterwards.
			foreach (var atom in parentAtom.Atoms.Values)
			{
				if (atom.Atoms.Count > 0)
				{
					RemoveChildren(atom);
				}
			}

			parentAtom.Atoms.Clear();
		}

		public void SetAtomValue(AtomValue value)
		{
			// Takes the same path as the indexer's setter and uses this atom's own key to find its
			// slot in the parent.
			AssignValueToExistingAtom(this, this.Key, value);
		}

		#region Events
		public event EventHandler<AtomEventArgs> AtomAdded;

		public event EventHandler<AtomEventArgs> AtomAdding;

		public event EventHandler<AtomChangeEventArgs> AtomChanged;

		public event EventHandler<AtomChangeEventArgs> AtomChanging;

		public event EventHandler<AtomEventArgs> AtomRemoved;

		public event EventHandler<AtomEventArgs> AtomRemoving;

		public event EventHandler<AtomValueEventArgs> AtomValueChanged;

		public event EventHandler<AtomValueEventArgs> AtomValueChanging;

		/// <summary>
		/// The handler here fires first, then the call passes to the parent with the original
		/// sender, so handlers at any level can see whose dictionary changed.
		/// </summary>
		protected virtual void OnAtomAdded(IAtom sender, IAtom childAtom)
		{
			var handler = AtomAdded;
			if (handler != null) handler(sender, new AtomEventArgs(childAtom));
			if (_parent != null) _parent.OnAtomAdded(sender, childAtom);
		}

		protected virtual void OnAtomAdding(IAtom sender, IAtom childAtom)
		{
			var handler = AtomAdding;
			if (handler != null) handler(sender, new AtomEventArgs(childAtom));
			if (_parent != null) _parent.OnAtomAdding(sender, childAtom);
		}

		protected virtual void OnAtomChanged(IAtom sender, IAtom childAtom, ChangeReason changeReason)
		{
			var handler = AtomChanged;
			if (handler != null) handler(sender, new AtomChangeEventArgs(childAtom, changeReason));
			if (_parent != null) _parent.OnAtomChanged(sender, childAtom, changeReason);
		}

		/// <summary>
		/// Value-change overload that reports the AtomValue itself with reason AtomValueChanged
		/// instead of a child atom.
		/// </summary>
		protected virtual void OnAtomChanged(IAtom sender, AtomValue atomValue)
		{
			var handler = AtomChanged;
			if (handler != null) handler(sender, new AtomChangeEventArgs(atomValue, ChangeReason.AtomValueChanged));
			if (_parent != null) _parent.OnAtomChanged(sender, atomValue);
		}

		protected virtual void OnAtomChanging(IAtom sender, AtomValue atomValue)
		{
			var handler = AtomChanging;
			if (handler != null) handler(sender, new AtomChangeEventArgs(atomValue, ChangeReason.AtomValueChanged));
			if (_parent != null) _parent.OnAtomChanging(sender, atomValue);
		}

		protected virtual void OnAtomChanging(IAtom sender, IAtom childAtom, ChangeReason changeReason)
		{
			var handler = AtomChanging;
			if (handler != null) handler(sender, new AtomChangeEventArgs(childAtom, changeReason));
			if (_parent != null) _parent.OnAtomChanging(sender, childAtom, changeReason);
		}

		protected virtual void OnAtomRemoved(IAtom sender, IAtom childAtom)
		{
			var handler = AtomRemoved;
			if (handler != null) handler(sender, new AtomEventArgs(childAtom));
			if (_parent != null) _parent.OnAtomRemoved(sender, childAtom);
		}

		protected virtual void OnAtomRemoving(IAtom sender, IAtom childAtom)
		{
			var handler = AtomRemoving;
			if (handler != null) handler(sender, new AtomEventArgs(childAtom));
			if (_parent != null) _parent.OnAtomRemoving(sender, childAtom);
		}

		protected virtual void OnAtomValueChanged(IAtom sender, AtomValue atomValue)
		{
			var handler = AtomValueChanged;
			if (handler != null) handler(sender, new AtomValueEventArgs(atomValue));
			if (_parent != null) _parent.OnAtomValueChanged(sender, atomValue);
		}

		protected virtual void OnAtomValueChanging(IAtom sender, AtomValue atomValue)
		{
			var handler = AtomValueChanging;
			if (handler != null) handler(sender, new AtomValueEventArgs(atomValue));
			if (_parent != null) _parent.OnAtomValueChanging(sender, atomValue);
		}

		/// <summary>
		/// Each child-dictionary event raises its specific event and then the general changed or
		/// changing event with a reason.
		/// </summary>
		void _atoms_ValueAdded(object sender, KeyValueEventArgs<string, IAtom> e)
		{
			OnAtomAdded(this, e.Value);
			OnAtomChanged(this, e.Value, ChangeReason.AtomAdded);
		}

		void _atoms_ValueAdding(object sender, KeyValueEventArgs<string, IAtom> e)
		{
			OnAtomAdding(this, e.Value);
			OnAtomChanging(this, e.Value, ChangeReason.AtomAdded);
		}

		void _atoms_ValueRemoved(object sender, KeyValueEventArgs<string, IAtom> e)
		{
			OnAtomRemoved(this, e.Value);
			OnAtomChanged(this, e.Value, ChangeReason.AtomRemoved);
		}

		void _atoms_ValueRemoving(object sender, KeyValueEventArgs<string, IAtom> e)
		{
			OnAtomRemoving(this, e.Value);
			OnAtomChanging(this, e.Value, ChangeReason.AtomRemoved);
		}

		#endregion

		public abstract AtomValue Value { get; set; }

		/// <summary>
		/// Value events are raised on this atom and its ancestors, not on the target atom's own
		/// handlers unless the target is this atom. Changing events come before any update and
		/// changed events after it.
		/// </summary>
		private void AssignValueToExistingAtom(IAtom atom, String key, AtomValue value)
		{
			if (atom == null) throw new ArgumentNullException("atom");

			// The read-only check runs before any event is raised.
			if (atom.Value.IsReadOnly) throw new NotSupportedException("AtomIsReadOnly");

			OnAtomValueChanging(atom, value);
			OnAtomChanging(atom, value);

			// Null keeps the atom and its children and only marks the value Undefined.
			if (value is null)
			{
				atom.Value.HasValue = ValueState.Undefined;
			}
			else
			{
				// An atom with no value is replaced by a new atom typed by value.ValueType. Its
				// children are copied over and re-pointed to it, then the old entry is removed and
				// the new one added under the same key, which raises removed and added events at
				// the parent.
				if (atom.HasValue == ValueState.HasNoValue)
				{
					var parent = atom.Parent;
					var newAtom = AtomTypeHelper.CreateGenericAtom(value.ValueType, key, value, parent);
					var copyAtoms = new KeyValuePair<String, IAtom>[atom.Atoms.Count];
					atom.Atoms.CopyTo(copyAtoms, 0);
					var newParentAtom = newAtom as Atom;
					foreach (var copyAtom in copyAtoms)
					{
						newAtom.Atoms.Add(copyAtom);
						var childAtom = copyAtom.Value as Atom;
						if (childAtom != null && newParentAtom != null)
							childAtom._parent = newParentAtom;
					}
					parent.Atoms.Remove(key);
					parent.Atoms.Add(key, newAtom);
				}
				else
				{
					// A read-only incoming value replaces the AtomValue object, and Atom<T> casts
					// it to its own AtomValue<T>. Otherwise only the inner value is copied into
					// the existing AtomValue.
					if (value.IsReadOnly)
						atom.Value = value;
					else
						atom.Value.Value = value.Value;
				}
			}

			OnAtomValueChanged(atom, value);
			OnAtomChanged(atom, value);
		}
	}

	/// <summary>
	/// Debugger view showing the atom's parent, key, children, value and value type; its indexer
	/// reads through the atom's own indexer.
	/// </summary>
	internal class AtomDebugView
	{
		private readonly IAtom _atom;
		public AtomDebugView(IAtom atom)
		{
			if (atom == null) throw new ArgumentNullException("atom");
			_atom = atom;
		}

		public IAtom Parent
		{
			get
			{
				return _atom.Parent;
			}
		}

		public String Key
		{
			get
			{
				return _atom.Key;
			}
		}

		public IDictionary<String, IAtom> Atoms
		{
			get
			{
				return _atom.Atoms;
			}
		}

		public AtomValue this[String key]
		{
			get
			{
				return _atom[key];
			}
		}

		public AtomValue AtomValue
		{
			get
			{
				return _atom.Value;
			}
		}

		public Type ValueType
		{
			get { return _atom.ValueType; }
		}
	}
}
