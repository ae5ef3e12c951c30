using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Valvavel.Core.v4.Properties;

namespace Valvavel.Core.Common.VirtualFileSystem
{
	/// <summary>
	/// Represents a folder in the local file system.
	/// </summary>
	public class LocalFileSystemFolder : VirtualFileSystemEntry<IFolder>, IFolder
	{
		private readonly DirectoryInfo _folder;
		/// <summary>
		/// Null when built without a virtual folder; Equals compares this reference, so a mounted
		/// and an unmounted instance of one path are never equal.
		/// </summary>
		private readonly IVirtualFolder _virtualFolder;

		/// <summary>
		/// Initializes a new instance of the <see cref="LocalFileSystemFolder"/> class.
		/// </summary>
		/// <param name="path">The path to the folder that this object represents.</param>
		/// <param name="virtualFolder">The virtual folder that this folder should be mounted onto.</param>
		/// <exception cref="ArgumentNullException"><paramref name="path"/> or <paramref name="virtualFolder"/> is <b>null</b>.</exception>
		public LocalFileSystemFolder(String path, IVirtualFolder virtualFolder) : this(path)
		{
			if ( virtualFolder == null )
			{
				throw new ArgumentNullException("virtualFolder");
			}

			_virtualFolder = virtualFolder;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LocalFileSystemFolder"/> class.
		/// </summary>
		/// <param name="path">The path to the folder that this object represents.</param>
		/// <exception cref="ArgumentNullException">If <paramref name="path"/> is <b>null</b>.</exception>
		public LocalFileSystemFolder(String path)
		{
			if ( path == null )
			{
				throw new ArgumentNullException("path");
			}

			// DirectoryInfo does not check that the folder exists; a missing folder only fails
			// when Files or Folders is read.
			_folder = new DirectoryInfo(path);

			InitNames();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LocalFileSystemFolder"/> class.
		/// </summary>
		/// <param name="folder">The folder that this object represents.</param>
		/// <param name="virtualFolder">The virtual folder that this folder should be mounted onto.</param>
		/// <exception cref="ArgumentNullException"><paramref name="folder"/> or <paramref name="virtualFolder"/> is <b>null</b>.</exception>
		public LocalFileSystemFolder(DirectoryInfo folder, IVirtualFolder virtualFolder) : this(folder)
		{
			if ( virtualFolder == null )
			{
				throw new ArgumentNullException("virtualFolder");
			}

			_virtualFolder = virtualFolder;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LocalFileSystemFolder"/> class.
		/// </summary>
		/// <param name="folder">The folder that this object represents.</param>
		/// <exception cref="ArgumentNullException"><paramref name="folder"/> is <b>null</b>.</exception>
		public LocalFileSystemFolder(DirectoryInfo folder)
		{
			if ( folder == null )
			{
				throw new ArgumentNullException("folder");
			}

			_folder = folder;

			InitNames();
		}

		#region IFolder Members

		/// <summary>
		/// Gets the collection of files that the folder owns.
		/// </summary>
		public IEnumerable<IFile> Files
		{
			// The iterator body runs at the first MoveNext, so access errors come during
			// enumeration and not when the property is read.
			get
			{
				FileInfo[] files;

				try
				{
					// GetFiles reads the whole listing at once, so files added during enumeration
					// are not seen.
					files = _folder.GetFiles();
				}
				catch ( UnauthorizedAccessException e )
				{
					// Only UnauthorizedAccessException is wrapped; other IO errors, such as a
					// missing folder, pass up as they are.
					throw new VirtualFileSystemException(String.Format(CultureInfo.InvariantCulture, Resources.AccessDenied0, _folder.FullName), e);
				}

				foreach ( FileInfo file in files )
				{
					yield return new LocalFileSystemFile(file);
				}
			}
		}

		/// <summary>
		/// Gets the collection of subfolders that the folder owns.
		/// </summary>
		public IEnumerable<IFolder> Folders
		{
			get
			{
				DirectoryInfo[] folders;

				try
				{
					folders = _folder.GetDirectories();
				}
				catch ( UnauthorizedAccessException e )
				{
					throw new VirtualFileSystemException(String.Format(CultureInfo.InvariantCulture, Resources.AccessDenied0, _folder.FullName), e);
				}

				foreach ( DirectoryInfo directory in folders )
				{
					// Child folders are built without a virtual folder, so they never equal a
					// folder made with the two-argument constructors.
					yield return new LocalFileSystemFolder(directory);
				}
			}
		}

		#endregion

		#region IEquatable<LocalFileSystemFolder> members

		/// <summary>
		/// Determines whether the specified other <see cref="IFolder"/> object is equal to the current <see cref="LocalFileSystemFolder"/> object.
		/// </summary>
		/// <param name="other">A <see cref="LocalFileSystemFolder"/> object to compare to the current <see cref="LocalFileSystemFolder"/> object.</param>
		public override bool Equals(IFolder other)
		{
			var localFileSystemFolder = other as LocalFileSystemFolder;

			if ( (object) localFileSystemFolder == null )
			{
				return false;
			}

			// The virtual folders are compared with the interface's == , which for interfaces is
			// reference equality.
			return base.Equals(other) && ( _virtualFolder == localFileSystemFolder._virtualFolder );
		}

		/// <summary>
		/// Compares the current <see cref="LocalFileSystemFolder"/> object with another <see cref="LocalFileSystemFolder"/> object.
		/// </summary>
		/// <param name="folder1">The first folder to compare with the second one.</param>
		/// <param name="folder2">The second folder to compare with the first one.</param>
		/// <returns>
		/// <b>true</b> if the specified object is equal to the current object; otherwise, <b>false</b>.
		/// </returns>
		public static bool operator ==(LocalFileSystemFolder folder1, LocalFileSystemFolder folder2)
		{
			if ( (object) folder1 == (object) folder2 )
			{
				return true;
			}

			if ( ( (object) folder1 == null ) && ( (object) folder2 != null ) )
			{
				return false;
			}

			return folder1.Equals(folder2);
		}

		/// <summary>
		/// Compares the current <see cref="LocalFileSystemFolder"/> object with another <see cref="LocalFileSystemFolder"/> object.
		/// </summary>
		/// <param name="folder1">The first folder to compare with the second one.</param>
		/// <param name="folder2">The second folder to compare with the first one.</param>
		/// <returns>
		/// <b>true</b> if the specified object is not equal to the current object; otherwise, <b>false</b>.
		/// </returns>
		public static bool operator !=(LocalFileSystemFolder folder1, LocalFileSystemFolder folder2)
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
			return Equals(obj as LocalFileSystemFolder);
		}

		/// <summary>
		/// Serves as a hash function for a particular type. 
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="LocalFileSystemFolder"/>.
		/// </returns>
		public override int GetHashCode()
		{
			// The hash uses only Name and FullName, so folders that are Equals hash alike.
			return base.GetHashCode();
		}

		#endregion

		#region Helper members

		/// <summary>
		/// Name and FullName come from the DirectoryInfo, so the base equality and sort order use
		/// the real path.
		/// </summary>
		private void InitNames()
		{
			Name = _folder.Name;
			FullName = _folder.FullName;
		}

		#endregion
	}
}
