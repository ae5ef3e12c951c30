/*
 * Atom subclass that stores its value as an AtomValue<T>. Every constructor ends in the
 * three-argument one, which rejects a null value, writes the key into the value and makes this
 * atom the value's Parent.
 */
using System;
using System.Diagnostics;

namespace Valvavel.Core.Atoms
{
	[Serializable]
	[DebuggerTypeProxy(typeof(AtomDebugView))]
	[DebuggerDisplay("Key = {Key}; HasValue = {HasValue}; Value = {Value.GetValueOrDefault()}; Atoms.Count = {Atoms.Keys.Count}")]
	class Atom<T> : Atom, IAtom<T>
	{
		AtomValue<T> _atomValue;

		public Atom() : this(String.Empty) { }
		public Atom(String key) : this(key, new AtomValue<T>()) { }
		public Atom(String key, Atom parent) : this(key, new AtomValue<T>(), parent) { }
		public Atom(String key, AtomValue<T> atomValue) : this(key, atomValue, null) { }
		public Atom(String key, AtomValue<T> atomValue, Atom parent) : base(parent)
		{
			if (atomValue == null)
				throw new ArgumentNullException("atomValue");
			_atomValue = atomValue;
			_atomValue.Key = key;
			_atomValue.Parent = this;
		}

		public override AtomValue Value
		{
			get
			{
				return ValueT;
			}
			set
			{
				// The cast throws InvalidCastException for an AtomValue with another type
				// argument.
				ValueT = (AtomValue<T>)value;
			}
		}

		public AtomValue<T> ValueT
		{
			get
			{
				return _atomValue;
			}
			set
			{
				_atomValue = value;
			}
		}
	}
}
