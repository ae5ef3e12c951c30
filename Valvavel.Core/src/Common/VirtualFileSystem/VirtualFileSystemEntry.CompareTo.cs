namespace Valvavel.Core.Common.VirtualFileSystem
{
	public abstract partial class VirtualFileSystemEntry<T>
	{
		#region IComparable<T> Members

		/// <summary>
		/// Compares the current instance with another folder entry.
		/// </summary>
		/// <param name="other">The folder entry to compare with the current instance.</param>
		/// <returns>
		/// A signed number indicating the relative values of this instance and <paramref name="other"/>.
		/// </returns>
		public int CompareTo(T other)
		{
			// Any instance sorts after null because string.Compare puts a non-null string after
			// null; a null Name counts as equal to null.
			if ( other == null )
			{
				return string.Compare(Name, null);
			}

			// Culture-sensitive, case-sensitive comparison of Name only; FullName plays no part in
			// ordering.
			return string.Compare(Name, other.Name);
		}

		#endregion
	}
}
