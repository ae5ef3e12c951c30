namespace Valvavel.Core.Atoms
{
	/// <summary>
	/// Represents the state of the value to know if there is a value or not.
	/// </summary>
	public enum ValueState
	{
		/// <summary>
		/// Specifies initial state of the <see cref="Value"/> state.
		/// </summary>
		None,

		/// <summary>
		/// Is specified when <see cref="Value"/> has a value because
		/// it was set.
		/// </summary>
		Set,

		/// <summary>
		/// Is specified when <see cref="Value"/> has not a value because
		/// it was set to default.
		/// </summary>
		NotSet,

		/// <summary>
		/// The value was set to null, so the atom holds no value: the same state as <see cref="NotSet"/>.
		/// </summary>
		Undefined = NotSet,

		/// <summary>
		/// The atom never got a value: the initial state <see cref="None"/>.
		/// </summary>
		HasNoValue = None
	}

	/// <summary>
	/// Holds the reasons for an atom change.
	/// </summary>
	public enum ChangeReason
	{
		/// <summary>
		/// The value none for no change.
		/// </summary>
		None = 0,
		/// <summary>
		/// The value when a child has been added.
		/// </summary>
		AddChild = 1,
		/// <summary>
		/// The value when a child has been removed.
		/// </summary>
		RemoveChild = 2,
		/// <summary>
		/// The value when the value of the atom was changed.
		/// </summary>
		ChangeValue = 3,
		/// <summary>
		/// A child atom was added (same as <see cref="AddChild"/>).
		/// </summary>
		AtomAdded = AddChild,
		/// <summary>
		/// A child atom was removed (same as <see cref="RemoveChild"/>).
		/// </summary>
		AtomRemoved = RemoveChild,
		/// <summary>
		/// The value of the atom was changed (same as <see cref="ChangeValue"/>).
		/// </summary>
		AtomValueChanged = ChangeValue,
	}

}
