using System;
using System.IO;
using Valvavel.Core.v4.Properties;

namespace Valvavel.Core.Common.VirtualFileSystem
{
	/// <summary>
	/// Represents a virtual file.
	/// </summary>
	public class VirtualFile : VirtualFileSystemEntry<IVirtualFile>, IVirtualFile, IDisposable
	{
		private bool _isDisposed;
		private IFile _mountedFile;
		private readonly IVirtualFolder _parentFolder;

		/// <summary>
		/// Occurs when this virtual file will be removed.
		/// </summary>
		public event EventHandler Removing;

		/// <summary>
		/// Gets the folder in which this file resides.
		/// </summary>
		public IVirtualFolder ParentFolder
		{
			// Set once in the constructor and never null.
			get { return _parentFolder; }
		}

		/// <summary>
		/// Removes this virtual file from the virtual file system.
		/// </summary>
		public void Remove()
		{
			// Handlers run before the mounted file is disposed, so they can still reach it.
			OnRemoving();
			Dispose();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="VirtualFile"/> class with the given name and as a child of the specified parent folder.
		/// </summary>
		/// <param name="name">The name of this file.</param>
		/// <param name="parentFolder">The parent folder in which this file resides.</param>
		/// <exception cref="ArgumentNullException"><paramref name="name"/> or <paramref name="parentFolder"/> is null.</exception>
		/// <exception cref="ArgumentException">The length of <paramref name="name"/> is 0.</exception>
		public VirtualFile(String name, IVirtualFolder parentFolder) : base(name)
		{
			// The base constructor already stored name; these checks run after it and throw before
			// FullName is set.
			if ( name == null )
			{
				throw new ArgumentNullException("name");
			}

			if ( name.Length == 0 )
			{
				throw new ArgumentException(Resources.ParameterNameMustNotBeEmpty, "name");
			}

			if ( parentFolder == null )
			{
				throw new ArgumentNullException("parentFolder");
			}

			_parentFolder = parentFolder;
			// FullName is taken from the parent's path at construction time and is not updated if
			// the parent changes.
			FullName = VirtualFileSystem.CombinePath(_parentFolder.FullName, Name);
		}

		/// <summary>
		/// Raises the <see cref="Removing"/> event.
		/// </summary>
		protected void OnRemoving()
		{
			EventHandler handler = Removing;
			if ( handler != null )
			{
				// Passes null instead of EventArgs.Empty, so handlers must not read the args.
				handler(this, null);
			}
		}

		/// <summary>
		/// Returns the name of this file.
		/// </summary>
		/// <returns>The name of this file.</returns>
		public override string ToString()
		{
			return Name;
		}

		#region IEquatable members

		/// <summary>
		/// Serves as a hash function for a particular type. 
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="VirtualFile"/>.
		/// </returns>
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// Determines whether the specified System.Object is equal to the current System.Object.
		/// </summary>
		/// <param name="obj">The System.Object to compare with the current System.Object.</param>
		/// <returns>True if the specified System.Object is equal to the current System.Object; otherwise, false.</returns>
		public override bool Equals(object obj)
		{
			// Anything that is not a VirtualFile, even another IVirtualFile, compares as not
			// equal.
			return Equals(obj as IVirtualFile);
		}

		#endregion

		#region IDisposable members

		/// <summary>
		/// Disposes the mounted file if it is disposable.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize( this );
		}

		/// <summary>
		/// Disposes the mounted file when called from user code and marks this file as disposed.
		/// </summary>
		/// <param name="disposing">If set to <b>true</b>, this method has been called directly or indirectly by a user's code. All managed and unmanaged resources will thus be freed.</param>
		private void Dispose(Boolean disposing)
		{
			// Only the first call disposes the mounted file; later calls only set the flag again.
			if ( !_isDisposed )
			{
				if ( disposing )
				{
					// Dispose managed resources.
					if ( _mountedFile is IDisposable )
					{
						( (IDisposable) _mountedFile ).Dispose();
					}
				}
			}

			_isDisposed = true;
		}

		#endregion

		#region IEquatable<VirtualFile> members

		/// <summary>
		/// Determines whether the specified <see cref="IVirtualFile"/> object is equal to the current <see cref="VirtualFile"/> object.
		/// </summary>
		/// <param name="other">A <see cref="VirtualFile"/> object to compare to the current <see cref="VirtualFile"/> object.</param>
		/// <returns></returns>
		public override bool Equals(IVirtualFile other)
		{
			var virtualFile = other as VirtualFile;

			if ( (object) virtualFile == null )
			{
				return false;
			}

			// Mounted files are compared with the interface's ==, which is reference equality; so
			// are the parent folders.
			return ( _mountedFile == virtualFile._mountedFile ) && (base.Equals(other)) && ( _parentFolder == virtualFile._parentFolder );
		}

		/// <summary>
		/// Compares the specified object instances.
		/// </summary>
		/// <param name="file1">The first file.</param>
		/// <param name="file2">The second file.</param>
		/// <returns>A 32-bit signed integer value indication whether the first file is lower (-1), equal (0) or higher (1) than the second file.</returns>
		public static int Compare(IComparable<IVirtualFile> file1, IVirtualFile file2)
		{
			if ( file1 == null )
			{
				throw new ArgumentNullException("file1");
			}

			// A null file2 does not throw here; it sorts before any file.
			return file1.CompareTo(file2);
		}
		
		/// <summary>
		/// Compares the current <see cref="VirtualFile"/> object with another <see cref="VirtualFile"/> object.
		/// </summary>
		/// <param name="file1">The first file to compare with the second one.</param>
		/// <param name="file2">The second file to compare with the first one.</param>
		/// <returns>
		/// <b>true</b> if the specified object is equal to the current object; otherwise, <b>false</b>.
		/// </returns>
		public static bool operator ==(VirtualFile file1, VirtualFile file2)
		{
			if ( (object) file1 == (object) file2 )
			{
				return true;
			}

			if ( ( (object) file1 == null ) && ( (object) file2 != null ) )
			{
				return false;
			}

			return file1.Equals(file2);
		}

		/// <summary>
		/// Compares the current <see cref="VirtualFile"/> object with another <see cref="VirtualFile"/> object.
		/// </summary>
		/// <param name="file1">The first file to compare with the second one.</param>
		/// <param name="file2">The second file to compare with the first one.</param>
		/// <returns>
		/// <b>true</b> if the specified object is not equal to the current object; otherwise, <b>false</b>.
		/// </returns>
		public static bool operator !=(VirtualFile file1, VirtualFile file2)
		{
			return !( file1 == file2 );
		}

		/// <summary>
		/// Determines whether the first object instance is less than the second <see cref="VirtualFile"/> object instance or not.
		/// </summary>
		/// <param name="file1">The first file.</param>
		/// <param name="file2">The second file.</param>
		/// <returns>
		/// <b>true</b> if <paramref name="file1"/> is less than <paramref name="file2"/>; otherwise, <b>false</b>.
		/// </returns>
		public static bool operator <(VirtualFile file1, VirtualFile file2)
		{
			// Throws ArgumentNullException when file1 is null, but a null file2 is allowed.
			return ( Compare(file1, file2) < 0 );
		}

		/// <summary>
		/// Determines whether the first object instance is greater than the second <see cref="VirtualFile"/> object instance or not.
		/// </summary>
		/// <param name="file1">The first file.</param>
		/// <param name="file2">The second file.</param>
		/// <returns>
		/// <b>true</b> if <paramref name="file1"/> is greater than <paramref name="file2"/>; otherwise, <b>false</b>.
		/// </returns>
		public static bool operator >(VirtualFile file1, VirtualFile file2)
		{
			return ( Compare(file1, file2) > 0 );
		}

		#endregion

		#region IVirtualFile members

		/// <summary>
		/// Determines whether this file has a <see cref="IFile"/> mounted. Mounted files are used to abstract access to resources such as files or streams.
		/// </summary>
		/// <returns>True if a file is mounted; otherwise, false.</returns>
		public bool IsMounted()
		{
			return ( _mountedFile != null );
		}

		/// <summary>
		/// Mounts a <see cref="IFile"/> to this file, allowing it to abstract access to resources such as files or streams.
		/// </summary>
		/// <param name="file">The file to mount to this virtual file.</param>
		/// <exception cref="System.ArgumentNullException">If <paramref name="file"/> is null.</exception>
		/// <exception cref="VirtualFileSystemException">This virtual file already has a file mounted.</exception>
		public void MountFile(IFile file)
		{
			if ( file == null )
			{
				throw new ArgumentNullException("file");
			}

			if ( _mountedFile != null )
			{
				throw new VirtualFileSystemException(Resources.MountOfVirtualFileNotAllowedReason0, Resources.VirtualFileAlreadyMounted);
			}

			_mountedFile = file;
		}

		/// <summary>
		/// Unmounts the currently mounted file, if available.
		/// </summary>
		public void UnmountFile()
		{
			// Drops the mounted file without disposing it, so the caller remains its owner.
			_mountedFile = null;
		}

		/// <summary>
		/// Returns a stream on the mounted file. If no file is mounted, a new memory file is mounted first.
		/// </summary>
		/// <param name="mode">The file mode to use to open the file.</param>
		/// <param name="access">The file access to use to open the file.</param>
		/// <returns>A new file stream on the mounted file.</returns>
		public Stream Open(FileMode mode, FileAccess access)
		{
			if ( _mountedFile == null )
			{
				// With nothing mounted, a MemoryFile is mounted, and it accepts only OpenOrCreate
				// with ReadWrite; any other mode then throws, yet the empty file stays mounted.
				_mountedFile = new MemoryFile();
			}

			return _mountedFile.Open(mode, access);
		}

		#endregion
	}
}
