namespace Valvavel.Core.Atoms
{
	/// <summary>
	/// Represents a typed atom.
	/// </summary>
	/// <typeparam name="T">The type of the atom value.</typeparam>
	public interface IAtom<T> : IAtom
	{
		#region Properties
		/// <summary>
		/// Gets or sets the typesafe atom value.
		/// </summary>
		/// <value>The typesafe atom value.</value>
		AtomValue<T> ValueT { get; set; }
		#endregion
	}
}
