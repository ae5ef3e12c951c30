using System;
using System.Collections.Generic;
using System.Security;

namespace Valvavel.Core.Atoms
{
	/// <summary>
	/// A node in a keyed tree; each node may hold one typed value and owns child atoms by key.
	/// Events come in pairs, raised before and after adding, removing, or changing a value.
	/// </summary>
	public interface IAtom
	{
		#region Events

		/// <summary>
		/// Occurs when this atom changes.
		/// </summary>
		event EventHandler<AtomChangeEventArgs> AtomChanged;

		/// <summary>
		/// Occurs when this atom is changing.
		/// </summary>
		event EventHandler<AtomChangeEventArgs> AtomChanging;

		/// <summary>
		/// Occurs when a child atom has been added.
		/// </summary>
		event EventHandler<AtomEventArgs> AtomAdded;

		/// <summary>
		/// Occurs when a new child atom is being added.
		/// </summary>
		event EventHandler<AtomEventArgs> AtomAdding;

		/// <summary>
		/// Occurs when a child atom has been removed.
		/// </summary>
		event EventHandler<AtomEventArgs> AtomRemoved;

		/// <summary>
		/// Occurs when a child atom is being removed.
		/// </summary>
		event EventHandler<AtomEventArgs> AtomRemoving;

		/// <summary>
		/// Occurs when the value of this atom has changed.
		/// </summary>
		event EventHandler<AtomValueEventArgs> AtomValueChanged;

		/// <summary>
		/// Occurs when the value of this atom is being changed.
		/// </summary>
		event EventHandler<AtomValueEventArgs> AtomValueChanging;
		#endregion

		#region Properties
		/// <summary>
		/// Gets all the child atoms this atom owns.
		/// </summary>
		IDictionary<string, IAtom> Atoms { get; }

		/// <summary>
		/// Gets or sets the atom value.
		/// </summary>
		/// <value>The atom value.</value>
		AtomValue Value { get; set; }

		/// <summary>
		/// Gets or sets the child atom at the specified key.
		/// </summary>
		AtomValue this[string key] { get; set; }

		/// <summary>
		/// Gets the string representing the identity of the atom.
		/// </summary>
		string Key { get; }

		/// <summary>
		/// Gets the parent atom.
		/// </summary>
		IAtom Parent { get; }

		/// <summary>
		/// Gets the <see cref="AtomValue"/> type of this atom.
		/// </summary>
		Type ValueType { get; }

		/// <summary>
		/// Gets the value state of this atom.
		/// </summary>
		/// <value>One value of <see cref="ValueState"/>.</value>
		ValueState HasValue { get; }
		#endregion

		#region Methods

		/// <summary>
		/// Checks if the specified atom is present in this atom.
		/// </summary>
		/// <param name="key">The key to check for.</param>
		/// <returns>True, if the atom is here, false otherwise.</returns>
		bool ContainsKey(string key);

		/// <summary>
		/// Gets the atom for the specified key.
		/// </summary>
		/// <param name="key">The key to lookup all the atom for.</param>
		/// <param name="atom">The atom, the <paramref name="key"/> is pointing to.</param>
		/// <returns>True, if the atom is found, false otherwise.</returns>
		bool TryGetValue(string key, out IAtom atom);

		/// <summary>
		/// Removes the speicifed atom out of this atom.
		/// </summary>
		/// <param name="key">The key of the atom.</param>
		/// <returns>True, if the atom was removed, false otherwise.</returns>
		bool Remove(string key);
		#endregion Methods
	}
}
