using System;
using System.Collections.Generic;
using Valvavel.Core.v4.Properties;

namespace Valvavel.Core.Common.VirtualFileSystem
{
	/// <summary>
	/// Represents a joined folder that consists of any number of other virtual folders.
	/// </summary>
	public class JoinedFolder : VirtualFileSystemEntry<IFolder>, IFolder
	{
		/// <summary>
		/// The joined folders in the order given; Files and Folders walk them in this order and
		/// yield duplicates as they come.
		/// </summary>
		private readonly EquatableCollection<IVirtualFolder> _folders;

		/// <summary>
		/// Initializes a new instance of the <see cref="JoinedFolder"/> class.
		/// </summary>
		/// <param name="folders">The folders to join.</param>
		/// <exception cref="ArgumentNullException"><paramref name="folders"/> is <b>null</b> or <b>null</b>-element.</exception>
		public JoinedFolder(ICollection<IVirtualFolder> folders)
		{
			if ( folders == null )
			{
				throw new ArgumentNullException("folders");
			}

			// Copies the caller's collection, so later changes to it do not reach this folder;
			// only AddFolder and RemoveFolder change the set.
			_folders = new EquatableCollection<IVirtualFolder>(folders.Count);

			foreach ( IVirtualFolder item in folders )
			{
				if ( item == null )
				{
					// One null element fails the whole constructor, and no JoinedFolder is
					// returned.
					throw new ArgumentNullException(Resources.NullValueInFoldersCollection);
				}

				_folders.Add(item);
			}
		}

		#region IFolder Members

		/// <summary>
		/// Gets the file collection of the folder, including all subfolders if available.
		/// </summary>
		public IEnumerable<IFile> Files
		{
			get
			{
				// Lazy: the folders are only read when the caller enumerates, so a folder added or
				// removed after this property was read still counts if enumeration has not begun.
				foreach ( IVirtualFolder folder in _folders )
				{
					foreach ( IFile file in GetFiles(folder) )
					{
						yield return file;
					}
				}
			}
		}

		/// <summary>
		/// A mounted folder gives only its own direct files; an unmounted one adds nothing itself
		/// and passes the call on to each virtual child, to any depth.
		/// </summary>
		private static IEnumerable<IFile> GetFiles(IVirtualFolder parent)
		{
			if ( parent.IsMounted )
			{
				foreach ( IFile file in parent.MountedFolder.Files )
				{
					yield return file;
				}
			}
			else
			{
				foreach ( IVirtualFolder folder in parent.Folders )
				{
					foreach ( IFile file in GetFiles(folder) )
					{
						yield return file;
					}
				}
			}
		}

		/// <summary>
		/// Gets the collection of subfolders that the folder owns, including all subfolders if available.
		/// </summary>
		public IEnumerable<IFolder> Folders
		{
			get
			{
				foreach ( IVirtualFolder folder in _folders )
				{
					foreach ( IFolder subFolder in GetFolders(folder) )
					{
						yield return subFolder;
					}
				}
			}
		}

		/// <summary>
		/// Same walk as GetFiles: a mounted folder gives its direct subfolders, and an unmounted
		/// one recurses into its virtual children.
		/// </summary>
		private static IEnumerable<IFolder> GetFolders(IVirtualFolder parent)
		{
			if ( parent.IsMounted )
			{
				foreach ( IFolder folder in parent.MountedFolder.Folders )
				{
					yield return folder;
				}
			}
			else
			{
				foreach ( IVirtualFolder folder in parent.Folders )
				{
					foreach ( IFolder subFolder in GetFolders(folder) )
					{
						yield return subFolder;
					}
				}
			}
		}

		#endregion

		#region IEquatable<JoinedFolder> members

		/// <summary>
		/// Determines whether the specified other <see cref="IFolder"/> object is equal to the current <see cref="JoinedFolder"/> object.
		/// </summary>
		/// <param name="other">A <see cref="JoinedFolder"/> object to compare to the current <see cref="JoinedFolder"/> object.</param>
		/// <returns></returns>
		public override bool Equals(IFolder other)
		{
			var joinedFolder = other as JoinedFolder;

			if ( (object) joinedFolder == null )
			{
				return false;
			}

			// Equal only if both hold equal folder collections and equal Name and FullName from
			// the base class.
			return _folders.Equals(joinedFolder._folders) && base.Equals(other);
		}

		/// <summary>
		/// Compares the current <see cref="JoinedFolder"/> object with another <see cref="JoinedFolder"/> object.
		/// </summary>
		/// <param name="folder1">The first folder to compare with the second one.</param>
		/// <param name="folder2">The second folder to compare with the first one.</param>
		/// <returns>
		/// <b>true</b> if the specified object is equal to the current object; otherwise, <b>false</b>.
		/// </returns>
		public static bool operator ==(JoinedFolder folder1, JoinedFolder folder2)
		{
			if ( (object) folder1 == (object) folder2 )
			{
				return true;
			}

			// With folder1 null and folder2 not null the answer is false; with folder1 not null,
			// Equals handles a null folder2.
			if ( ( (object) folder1 == null ) && ( (object) folder2 != null ) )
			{
				return false;
			}

			return folder1.Equals(folder2);
		}

		/// <summary>
		/// Compares the current <see cref="JoinedFolder"/> object with another <see cref="JoinedFolder"/> object.
		/// </summary>
		/// <param name="folder1">The first folder to compare with the second one.</param>
		/// <param name="folder2">The second folder to compare with the first one.</param>
		/// <returns>
		/// <b>true</b> if the specified object is not equal to the current object; otherwise, <b>false</b>.
		/// </returns>
		public static bool operator !=(JoinedFolder folder1, JoinedFolder folder2)
		{
			return !( folder1 == folder2 );
		}

		#endregion

		#region IEquatable members

		/// <summary>
		/// Determines whether the specified System.Object is equal to the current System.Object.
		/// </summary>
		/// <param name="obj">The System.Object to compare with the current System.Object.</param>
		/// <returns>
		/// True if the specified System.Object is equal to the current System.Object; otherwise, false.
		/// </returns>
		public override bool Equals(object obj)
		{
			return Equals(obj as JoinedFolder);
		}

		/// <summary>
		/// Serves as a hash function for a particular type. 
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="JoinedFolder"/>.
		/// </returns>
		public override int GetHashCode()
		{
			// Only Name and FullName go into the hash, so two folders that are Equals always hash
			// alike, though folders that differ in content may collide.
			return base.GetHashCode();
		}

		#endregion

		/// <summary>
		/// Adds a folder to this joined folder.
		/// </summary>
		/// <param name="folder">The folder to add.</param>
		/// <exception cref="ArgumentNullException"><paramref name="folder"/> is <b>null</b>.</exception>
		public void AddFolder(IVirtualFolder folder)
		{
			if ( folder == null )
			{
				throw new ArgumentNullException("folder");
			}

			_folders.Add(folder);
		}

		/// <summary>
		/// Removes the given folder from this joined folder.
		/// </summary>
		/// <param name="folder">The folder to remove.</param>
		/// <exception cref="ArgumentNullException"><paramref name="folder"/> is <b>null</b>.</exception>
		public bool RemoveFolder(IVirtualFolder folder)
		{
			if ( folder == null )
			{
				throw new ArgumentNullException("folder");
			}

			// Returns false when the folder was not part of this joined folder.
			return _folders.Remove(folder);
		}
	}
}
