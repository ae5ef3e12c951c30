using System;

namespace Valvavel.Core.Atoms
{
	/// <summary>
	/// Carries the child atom involved in an atom adding/added or removing/removed event.
	/// </summary>
	public class AtomEventArgs : EventArgs
	{
		private readonly IAtom _atom;

		public AtomEventArgs(IAtom atom)
		{
			_atom = atom;
		}

		/// <summary>
		/// Gets the atom that was added or removed.
		/// </summary>
		public IAtom Atom
		{
			get { return _atom; }
		}
	}

	/// <summary>
	/// Carries the atom or the atom value involved in an atom changing or changed event and the reason of the change.
	/// </summary>
	public class AtomChangeEventArgs : EventArgs
	{
		private readonly IAtom _atom;
		private readonly AtomValue _atomValue;
		private readonly ChangeReason _changeReason;

		public AtomChangeEventArgs(IAtom atom, ChangeReason changeReason)
		{
			_atom = atom;
			_changeReason = changeReason;
		}

		public AtomChangeEventArgs(AtomValue atomValue, ChangeReason changeReason)
		{
			_atomValue = atomValue;
			_changeReason = changeReason;
		}

		/// <summary>
		/// Gets the child atom that was added or removed; null for a value change.
		/// </summary>
		public IAtom Atom
		{
			get { return _atom; }
		}

		/// <summary>
		/// Gets the new atom value; null for an added or removed child.
		/// </summary>
		public AtomValue AtomValue
		{
			get { return _atomValue; }
		}

		/// <summary>
		/// Gets the reason of the change.
		/// </summary>
		public ChangeReason ChangeReason
		{
			get { return _changeReason; }
		}
	}
}
