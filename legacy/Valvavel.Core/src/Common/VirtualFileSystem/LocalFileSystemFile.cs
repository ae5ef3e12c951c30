using System;
using System.IO;

namespace Valvavel.Core.Common.VirtualFileSystem
{
	/// <summary>
	/// Represents a file in the local file system.
	/// </summary>
	public class LocalFileSystemFile : VirtualFileSystemEntry<IFile>, IFile
	{
		/// <summary>
		/// Set once by InitFileNames, which also copies Name and FullName from it.
		/// </summary>
		FileInfo _file;

		/// <summary>
		/// Initializes a new instance of the <see cref="LocalFileSystemFile"/> class.
		/// </summary>
		/// <param name="path">The path to the file that this object represents.</param>
		/// <exception cref="ArgumentNullException"><paramref name="path"/> is <b>null</b>.</exception>
		public LocalFileSystemFile(String path)
		{
			if ( path == null )
			{
				throw new ArgumentNullException("path");
			}

			// FileInfo takes the path as it is and does not check that the file exists; a missing
			// file only fails on Open.
			InitFileNames(new FileInfo(path));
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LocalFileSystemFile"/> class.
		/// </summary>
		/// <param name="file">The file that this object represents.</param>
		/// <exception cref="ArgumentNullException"><paramref name="file"/> is <b>null</b>.</exception>
		public LocalFileSystemFile(FileInfo file)
		{
			if ( file == null )
			{
				throw new ArgumentNullException("file");
			}

			InitFileNames(file);
		}

		void InitFileNames(FileInfo file)
		{
			_file = file;
			Name = _file.Name;
			FullName = _file.FullName;
		}

		#region IEquatable<LocalFileSystemFile> members

		/// <summary>
		/// Determines whether the specified IFile is equal to the current local file system file object.
		/// </summary>
		/// <param name="other">The file to compare with the current local file system file object.</param>
		/// <returns><b>true</b> if the specified object is equal to the current local file system file object; otherwise, <b>false</b>.</returns>
		public override bool Equals(IFile other)
		{
			var file = other as LocalFileSystemFile;

			if ( (object) file == null )
			{
				return false;
			}

			// Compares the full paths of the FileInfo objects and the base Name and FullName.
			return String.Equals(_file.FullName, file._file.FullName) && base.Equals(other);
		}

		/// <summary>
		/// Compares the current <see cref="LocalFileSystemFile"/> object with another <see cref="LocalFileSystemFile"/> object.
		/// </summary>
		/// <param name="file1">The first file to compare with the second one.</param>
		/// <param name="file2">The second file to compare with the first one.</param>
		/// <returns>
		/// <b>true</b> if the specified object is equal to the current object; otherwise, <b>false</b>.
		/// </returns>
		public static bool operator ==(LocalFileSystemFile file1, LocalFileSystemFile file2)
		{
			if ( (object) file1 == (object) file2 )
			{
				return true;
			}

			// A null file1 against a non-null file2 is false; when file1 is not null, Equals copes
			// with a null file2.
			if ( ( (object) file1 == null ) && ( (object) file2 != null ) )
			{
				return false;
			}

			return file1.Equals(file2);
		}

		/// <summary>
		/// Compares the current <see cref="LocalFileSystemFile"/> object with another <see cref="LocalFileSystemFile"/> object.
		/// </summary>
		/// <param name="file1">The first file to compare with the second one.</param>
		/// <param name="file2">The second file to compare with the first one.</param>
		/// <returns>
		/// <b>true</b> if the specified object is not equal to the current object; otherwise, <b>false</b>.
		/// </returns>
		public static bool operator !=(LocalFileSystemFile file1, LocalFileSystemFile file2)
		{
			return !( file1 == file2 );
		}

		#endregion

		#region IEquatable

		/// <summary>
		/// Determines whether the specified System.Object is equal to the current local file system file object.
		/// </summary>
		/// <param name="obj">The System.Object to compare with the current local file system file object.</param>
		/// <returns><b>true</b> if the specified System.Object is equal to the current local file system file object; otherwise, <b>false</b>.</returns>
		public override bool Equals(object obj)
		{
			return Equals(obj as LocalFileSystemFile);
		}

		/// <summary>
		/// Serves as a hash function for a particular type. 
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="LocalFileSystemFile"/>.
		/// </returns>
		public override int GetHashCode()
		{
			// The hash uses only Name and FullName, which are equal whenever two files are Equals.
			return base.GetHashCode();
		}

		#endregion

		#region IFile members

		/// <summary>
		/// Mode and access go straight to FileInfo.Open, so the caller owns the stream, and every
		/// call opens a new one.
		/// </summary>
		public Stream Open(FileMode mode, FileAccess access)
		{
			return _file.Open(mode, access);
		}

		#endregion
	}
}
