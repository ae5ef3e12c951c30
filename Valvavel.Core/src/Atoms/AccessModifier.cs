namespace Valvavel.Core.Atoms
{
	/// <summary>
	/// Represent the access modifiers.
	/// </summary>
	public enum AccessModifier
	{
		/// <summary>
		/// Represents a read only value.
		/// </summary>
		ReadOnly,

		/// <summary>
		/// Represents a read and writable value.
		/// </summary>
		ReadWritable,
	}
}
