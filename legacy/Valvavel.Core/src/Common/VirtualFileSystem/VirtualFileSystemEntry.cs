using System;

namespace Valvavel.Core.Common.VirtualFileSystem
{
	/// <summary>
	/// Represents a virtual file system entry that allows sorting and comparing.
	/// </summary>
	/// <typeparam name="T">The type of the inherited classes of this class.</typeparam>
	public abstract class VirtualFileSystemEntry<T> : IVirtualFileSystemEntry<T>, IComparable<T>, IComparable, IEquatable<T> where T : IVirtualFileSystemEntry<T>
	{
		/// <summary>
		/// Stays empty until a derived class sets it through the internal setters, as the local
		/// file and folder classes do.
		/// </summary>
		private string _name;
		private string _fullName;

		/// <summary>
		/// Initializes a new instance of the <b>VirtualFileSystemEntry</b> class.
		/// </summary>
		protected VirtualFileSystemEntry() : this(string.Empty, string.Empty)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <b>VirtualFileSystemEntry</b> class with the specified name.
		/// </summary>
		/// <param name="name">The name of the new instance.</param>
		protected VirtualFileSystemEntry(string name) : this(name, string.Empty)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <b>VirtualFileSystemEntry</b> class with the specified name and full name.
		/// </summary>
		/// <param name="name">The name of the new instance.</param>
		/// <param name="fullName">The full name of the new instance.</param>
		protected VirtualFileSystemEntry(string name, string fullName)
		{
			_name = name;
			_fullName = fullName;
		}

		#region IFolderEntry members

		/// <summary>
		/// Gets the name of the entry.
		/// </summary>
		public string Name
		{
			get { return this._name; }
			internal set { _name = value; }
		}

		/// <summary>
		/// Gets the full name of the entry.
		/// </summary>
		public string FullName
		{
			get { return this._fullName; }
			internal set { _fullName = value; }
		}

		#endregion

		#region IComparable<T> members

		/// <summary>
		/// Compares the current instance with another object of <typeparamref name="T"/>.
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

		#region IComparable members

		/// <summary>
		/// Compares the current instance with another object of the same type and returns an integer that indicates whether the current instance precedes, follows, or occurs in the same position in the sort order as the other object.
		/// </summary>
		/// <param name="obj">The folder entry to compare with the current instance.</param>
		/// <returns>
		/// A signed number indicating the relative values of this instance and <paramref name="obj"/>.
		/// </returns>
		public int CompareTo(object obj)
		{
			// A cast that throws InvalidCastException for an object that is not a T; a null obj
			// passes through as a null T.
			return CompareTo((T) obj);
		}

		#endregion

		#region IEquatable members

		/// <summary>
		/// Serves as a hash function for a particular type. 
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="VirtualFileSystemEntry{T}"/>.
		/// </returns>
		public override int GetHashCode()
		{
			// Throws NullReferenceException when Name or FullName is null.
			return ( _name.GetHashCode() ^ _fullName.GetHashCode() );
		}

		/// <summary>
		/// Determines whether the specified System.Object is equal to the current System.Object.
		/// </summary>
		/// <param name="obj">The System.Object to compare with the current System.Object.</param>
		/// <returns>
		/// True if the specified System.Object is equal to the current System.Object; otherwise, false.
		/// </returns>
		public override bool Equals(object obj)
		{
			if ( obj == null )
			{
				return false;
			}

			if ( ReferenceEquals(this, obj) )
			{
				return true;
			}

			// An object that is not a T is never equal; otherwise the value comparison of
			// Equals(T) decides.
			return (obj is T) && (Equals((T) obj));
		}

		/// <summary>
		/// Determines whether the specified other object equals the current instance.
		/// </summary>
		/// <param name="other">The folder entry to compare with the current instance.</param>
		/// <returns>
		/// True if <paramref name="other"/> equals the current instance; otherwise, false.
		/// </returns>
		public virtual bool Equals(T other)
		{
			if ( other == null )
			{
				return false;
			}

			if ( ReferenceEquals(other, this) )
			{
				return true;
			}

			// Ordinal, case-sensitive comparison, so names that differ only in case are not equal.
			if ((_name != other.Name) || (_fullName != other.FullName))
			{
				return false;
			}

			return true;
		}

		#endregion

		#region Binary members

		/// <summary>
		/// Determines whether the specified object instances are considered equal.
		/// </summary>
		/// <param name="virtualFileSystemEntry1">The first virtual file system entry.</param>
		/// <param name="virtualFileSystemEntry2">The second virtual file system entry.</param>
		/// <returns>
		/// true if the object instances are equal; otherwise, false.
		/// </returns>
		public static bool operator ==(VirtualFileSystemEntry<T> virtualFileSystemEntry1, VirtualFileSystemEntry<T> virtualFileSystemEntry2)
		{
			if ( ReferenceEquals(virtualFileSystemEntry1, virtualFileSystemEntry2) )
			{
				return true;
			}

			if (((object) virtualFileSystemEntry1 == null) && ((object) virtualFileSystemEntry2 != null))
			{
				return false;
			}

			// Reached only when entry1 is not null; the virtual Equals(T) handles a null entry2.
			return virtualFileSystemEntry1.Equals(virtualFileSystemEntry2);
		}

		/// <summary>
		/// Determines whether the specified object instances are not equal.
		/// </summary>
		/// <param name="virtualFileSystemEntry1">The first virtual file system entry.</param>
		/// <param name="virtualFileSystemEntry2">The second virtual file system entry.</param>
		/// <returns>
		/// true if the object instances are not equal; otherwise, false.
		/// </returns>
		public static bool operator !=(VirtualFileSystemEntry<T> virtualFileSystemEntry1, VirtualFileSystemEntry<T> virtualFileSystemEntry2)
		{
			return !(virtualFileSystemEntry1 == virtualFileSystemEntry2);
		}

		/// <summary>
		/// Determines whether the <see cref="VirtualFileSystemEntry{T}"/> object instance is less than another <see cref="VirtualFileSystemEntry{T}"/> object instance or not.
		/// </summary>
		/// <param name="virtualFileSystemEntry1">The first virtual file system entry.</param>
		/// <param name="virtualFileSystemEntry2">The second virtual file system entry.</param>
		/// <returns>
		/// true if <paramref name="virtualFileSystemEntry1"/> is less than <paramref name="virtualFileSystemEntry2"/>; otherwise, false.
		/// </returns>
		public static bool operator <(VirtualFileSystemEntry<T> virtualFileSystemEntry1, VirtualFileSystemEntry<T> virtualFileSystemEntry2)
		{
			// Both < and > throw on a null operand instead of ordering it, unlike CompareTo.
			if ( virtualFileSystemEntry1 == null )
			{
				throw new ArgumentNullException("virtualFileSystemEntry1");
			}

			if ( virtualFileSystemEntry2 == null )
			{
				throw new ArgumentNullException("virtualFileSystemEntry2");
			}

			return virtualFileSystemEntry1.CompareTo(virtualFileSystemEntry2) < 0;
		}

		/// <summary>
		/// Determines whether the <see cref="VirtualFileSystemEntry{T}"/> object instance is greater than another <see cref="VirtualFileSystemEntry{T}"/> object instance or not.
		/// </summary>
		/// <param name="virtualFileSystemEntry1">The first virtual file system entry.</param>
		/// <param name="virtualFileSystemEntry2">The second virtual file system entry.</param>
		/// <returns>
		/// true if <paramref name="virtualFileSystemEntry1"/> is greater than <paramref name="virtualFileSystemEntry2"/>; otherwise, false.
		/// </returns>
		public static bool operator >(VirtualFileSystemEntry<T> virtualFileSystemEntry1, VirtualFileSystemEntry<T> virtualFileSystemEntry2)
		{
			if ( virtualFileSystemEntry1 == null )
			{
				throw new ArgumentNullException("virtualFileSystemEntry1");
			}

			if ( virtualFileSystemEntry2 == null )
			{
				throw new ArgumentNullException("virtualFileSystemEntry2");
			}

			return virtualFileSystemEntry1.CompareTo(virtualFileSystemEntry2) > 0;
		}

		#endregion
	}
}
