/*
 * Base for virtual file system entries: it holds a name and a full path and defines equality and
 * ordering over them. Equals(object) narrows to Equals(T), which compares Name and FullName, and
 * GetHashCode combines the same two strings. The ordering operators check for null and then defer
 * to CompareTo.
 */
using System;
using Valvavel.Core.Common.Properties;

namespace Valvavel.Core.Common.VirtualFileSystem
{
	/// <summary>
	/// 	Represents a virtual file system entity
	/// </summary>
	public abstract partial class VirtualFileSystemEntry<T> : IVirtualFileSystemEntry<T>
		where T : IVirtualFileSystemEntry<T>
	{
		private string _name;
		private string _fullName;

		/// <summary>
		/// Chains through the other constructors, so both the name and the full name start empty.
		/// </summary>
		protected VirtualFileSystemEntry()
			: this(string.Empty)
		{
		}

		protected VirtualFileSystemEntry(string name)
			: this(name, string.Empty)
		{
		}

		/// <summary>
		/// No validation is done here. A null name or fullName is stored as given, and GetHashCode
		/// would then throw NullReferenceException.
		/// </summary>
		protected VirtualFileSystemEntry(string name, string fullName)
		{
			_name = name;
			_fullName = fullName;
		}


		#region IVirtualFileSystemEntry<T> Members

		public string FullName
		{
			get { return _fullName; }
			// Types in the same assembly can set this after construction. VirtualFile does so by
			// combining its parent's full path with its own name.
			internal set { _fullName = value; }
		}

		public string Name
		{
			get { return _name; }
			internal set { _name = value; }
		}

		#endregion

		#region IComparable Members

		public int CompareTo(object obj)
		{
			// An obj of any type other than T makes the cast throw InvalidCastException.
			return CompareTo((T) obj);
		}

		#endregion


		#region Override System.Object Members

		public override int GetHashCode()
		{
			// Equal names and full paths give equal hashes, which keeps the hash consistent with
			// Equals(T).
			return _name.GetHashCode() ^ _fullName.GetHashCode();
		}

		#endregion

		#region Override System.Object Members

		/// <summary>
		/// 	Determines whether this instance equals another one.
		/// </summary>
		/// <param name="obj">The file to compare with</param>
		/// <returns>
		/// 	Returns true if both instance reference the same object or obj is a T that Equals(T) finds equal, otherwise false
		/// </returns>
		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;

			if (ReferenceEquals(this, obj))
				return true;

			// Only instances of T pass; they are then compared by Name and FullName.
			if (!(obj is T))
				return false;

			return Equals((T) obj);
		}

		#endregion

		#region IVirtualFileSystemEntry<T> Members

		/// <summary>
		/// VirtualFile overrides this and also requires the same mounted file and parent folder.
		/// </summary>
		public virtual bool Equals(T other)
		{
			if (other == null)
				return false;

			if (ReferenceEquals(other, this))
				return true;
			
			// Uses ordinal string equality, so "a" and "A" count as different entries.
			return
				_name == other.Name &&
				_fullName == other.FullName;
		}

		#endregion

		public static bool operator ==(
			VirtualFileSystemEntry<T> virtualFileSystemEntry1,
			VirtualFileSystemEntry<T> virtualFileSystemEntry2)
		{
			if (ReferenceEquals(virtualFileSystemEntry1, virtualFileSystemEntry2))
				return true;

			// Two nulls were already caught by ReferenceEquals. A non-null left operand reaches
			// Equals, which returns false for a null right operand.
			if (ReferenceEquals(virtualFileSystemEntry1, null) && !ReferenceEquals(virtualFileSystemEntry2, null))
				return false;

			return virtualFileSystemEntry1.Equals(virtualFileSystemEntry2);
		}

		public static bool operator !=(
			VirtualFileSystemEntry<T> virtualFileSystemEntry1,
			VirtualFileSystemEntry<T> virtualFileSystemEntry2)
		{
			return !(virtualFileSystemEntry1 == virtualFileSystemEntry2);
		}

		public static bool operator <(
			VirtualFileSystemEntry<T> virtualFileSystemEntry1,
			VirtualFileSystemEntry<T> virtualFileSystemEntry2)
		{
			if (virtualFileSystemEntry1 == null)
				throw new ArgumentNullException("virtualFileSystemEntry1");
			if (virtualFileSystemEntry2 == null)
				throw new ArgumentNullException("virtualFileSystemEntry2");

			return virtualFileSystemEntry1.CompareTo(virtualFileSystemEntry2) < 0;
		}

		public static bool operator >(
			VirtualFileSystemEntry<T> virtualFileSystemEntry1,
			VirtualFileSystemEntry<T> virtualFileSystemEntry2)
		{
			if (virtualFileSystemEntry1 == null)
				throw new ArgumentNullException("virtualFileSystemEntry1");
			if (virtualFileSystemEntry2 == null)
				throw new ArgumentNullException("virtualFileSystemEntry2");

			return virtualFileSystemEntry1.CompareTo(virtualFileSystemEntry2) > 0;
		}
	}
}
