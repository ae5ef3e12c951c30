using System;
using System.IO;

namespace Valvavel.Core.Common.VirtualFileSystem
{
	/// <summary>
	/// A file entry in the virtual tree; its data lives in an optional mounted IFile, and the
	/// parent folder is fixed at construction.
	/// </summary>
	public class VirtualFile : VirtualFileSystemEntry<IVirtualFile>, IVirtualFile
	{
		public VirtualFile(string name, IVirtualFolder parentFolder) 
			: base(name)
		{
			if (name == null)
				throw new ArgumentNullException("name");

			if (name.Length == 0)
				throw new ArgumentException(Properties.Resources.ParameterNameMustNotBeEmpty, "name");

			if (parentFolder == null)
				throw new ArgumentNullException("parentFolder");

			_parentFolder = parentFolder;

			// FullName is computed once here from the parent's FullName, so it does not follow the
			// parent if that is later renamed or moved.
			FullName = VirtualFileSystem.CombinePath(_parentFolder.FullName, Name);
		}

		/// <summary>
		/// 	Dispose for disposable member variables
		/// </summary>
		/// <param name="disposing">if <code>true</code> then dispose the mounted file</param>
		private void Dispose(bool disposing)
		{
			if (!_isDisposed)
			{
				//call Dispose() for disposable member variables
				if (disposing && _mountedFile is IDisposable)
					((IDisposable) _mountedFile).Dispose();

				_isDisposed = true;
			}
		}

		/// <summary>
		/// 	Publishes the removing event.
		/// </summary>
		protected void OnRemoving()
		{
			// Subscribers run before Dispose in Remove, so handlers still see the mounted file
			// attached.
			if (Removing != null)
				Removing(this, null);
		}

		public IVirtualFolder ParentFolder
		{
			get { return _parentFolder; }
		}
		private readonly IVirtualFolder _parentFolder;
		private bool _isDisposed = false;
		private IFile _mountedFile;

		#region Implementation of IDisposable

		/// <summary>
		/// 	Releases unmanaged and managed resources used by the current instance
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion


		#region IVirtualFile Members

		/// <summary>
		/// 	Determines whether this instance equals another one.
		/// </summary>
		/// <param name="other">The object with which to compare.</param>
		/// <returns>
		/// 	<em>true</em> if the objects are equal; otherwise, <em>false</em>.
		/// </returns>
		public override bool Equals(IVirtualFile other)
		{
			var virtualFile = other as VirtualFile;
			if (virtualFile == null)
				return false;

			// Mounted files are compared by reference, so two entries with equal names but
			// different mounted instances are not equal.
			if (_mountedFile != virtualFile._mountedFile)
				return false;

			// The base comparison checks Name and FullName; the parent folder is then compared by
			// reference.
			if (!base.Equals(other))
				return false;

			if (_parentFolder != virtualFile._parentFolder)
				return false;

			return true;
		}

		/// <summary>
		/// 	Determines whether a file is mounted.
		/// </summary>
		/// <returns>
		/// 	<em><code>true</code></em> if a file is mounted; otherwise, <em><code>false</code></em>.
		/// </returns>
		public bool IsMounted()
		{
			return (_mountedFile != null);
		}

		/// <summary>
		/// 	Mounts the file.
		/// </summary>
		/// <param name="file">The file.</param>
		/// <exception cref="System.ArgumentNullException">If
		/// <code>file</code> contains <code>null</code>.
		/// </exception>
		/// <remarks>
		/// 	Attaches the file which contains the actual data.
		/// </remarks>
		public void MountFile(IFile file)
		{
			if (file == null)
				throw new ArgumentNullException("file");

			// Mounting twice is refused rather than replacing data silently; call UnmountFile
			// first to swap the data.
			if (_mountedFile != null)
				throw new VirtualFileSystemException(
					Properties.Resources.MountOfVirtualFileNotAllowedReason0,
					Properties.Resources.VirtualFileAlreadyMounted);

			_mountedFile = file;
		}

		/// <summary>
		/// 	Builds a stream for mode and access
		/// </summary>
		/// <param name="mode">Defines how the should be opened</param>
		/// <param name="access">Defines how the file to be accessed by the stream</param>
		/// <returns>The created stream</returns>
		public Stream Open(FileMode mode, FileAccess access)
		{
			// Opening an unmounted file attaches a new MemoryFile, so the entry counts as mounted
			// from then on and later MountFile calls fail.
			if (_mountedFile == null)
				_mountedFile = new MemoryFile();
			return _mountedFile.Open(mode, access);
		}

		/// <summary>
		/// 	Removes this file from the parent folder.
		/// </summary>
		public void Remove()
		{
			// Removal from the parent is left to Removing handlers; this method itself only raises
			// the event and disposes.
			OnRemoving();
			Dispose();
		}

		/// <summary>
		/// 	Publishes that the file is removing.
		/// </summary>
		public event EventHandler Removing;


		/// <summary>
		/// 	Unmounts the file.
		/// </summary>
		/// <remarks>
		/// 	Removes the file from the instance.
		/// </remarks>
		public void UnmountFile()
		{
			// Unmounting drops the reference without disposing the mounted file; the caller keeps
			// responsibility for releasing it.
			_mountedFile = null;
		}

		#endregion

		/// <summary>
		/// 	Compares the file objects.
		/// </summary>
		/// <param name="file1">First file.</param>
		/// <param name="file2">Second file.</param>
		/// <returns>
		/// 	A 32-bit signed integer that indicates the lexical relationship between the two
		/// 	comparands.
		/// 	Value Condition Less than zero <em>file1</em> is less than <em>file2</em>. Zero<em>
		///          file1</em> equals <em>file2</em>. Greater than zero<em>file1</em> is
		/// 	greater than <em>file2</em>.
		/// </returns>
		public static int Compare(IComparable<IVirtualFile> file1, IVirtualFile file2)
		{
			if (file1 == null)
				throw new ArgumentNullException("file1");

			return file1.CompareTo(file2);
		}

		public static bool operator ==(VirtualFile file1, VirtualFile file2)
		{
			if (ReferenceEquals(file1, file2))
				return true;

			// A null right operand falls through to Equals, which returns false for null, so a
			// non-null file never equals null.
			if (ReferenceEquals(file1, null) && !ReferenceEquals(file2, null))
				return false;

			// If file1 is null here file2 was null as well, which the reference check above
			// already returned true for.
			return file1.Equals(file2);
		}

		public static bool operator !=(VirtualFile file1, VirtualFile file2)
		{
			return !(file1 == file2);
		}

		public static bool operator <(VirtualFile file1, VirtualFile file2)
		{
			return (Compare(file1, file2) < 0);
		}

		public static bool operator >(VirtualFile file1, VirtualFile file2)
		{
			return (Compare(file1, file2) > 0);
		}


		#region Override System.Object Members

		/// <summary>
		/// 	Returns the name of the file
		/// </summary>
		/// <returns>The name of the file</returns>
		public override string ToString()
		{
			return Name;
		}

		#endregion

		#region Overrides of System.Object

		public override bool Equals(object obj)
		{
			return Equals(obj as IVirtualFile);
		}

		public override int GetHashCode()
		{
			// Hashes Name and FullName only, so entries that are unequal by mount or parent can
			// share a hash, which is permitted.
			return base.GetHashCode();
		}

		#endregion
	}
}
