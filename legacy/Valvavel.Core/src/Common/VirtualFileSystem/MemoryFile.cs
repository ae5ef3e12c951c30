using System;
using System.IO;
using Valvavel.Core.v4.Properties;

namespace Valvavel.Core.Common.VirtualFileSystem
{
	/// <summary>
	/// Represents a file that exists in the memory only. It allows the virtual file system to receive memory data. 
	/// </summary>
	public class MemoryFile : VirtualFileSystemEntry<IFile>, IFile, IDisposable
	{
		// Flag: Has Dispose already been called
		private bool _disposed;
		/// <summary>
		/// Created on the first Open and handed back, rewound, on every later Open, so all callers
		/// share one content.
		/// </summary>
		private Stream _stream;

		#region Constructors and destructor

		/// <summary>
		/// Initializes a new instance of the <see cref="MemoryFile"/> class.
		/// </summary>
		public MemoryFile() : base(string.Empty, string.Empty)
		{
		}

		void CheckIfObjectIsDisposed()
		{
			if ( _disposed )
			{
				// Equals, GetHashCode and Open all throw this once the file is disposed.
				throw new ObjectDisposedException(GetType().ToString());
			}
		}

		/// <summary>
		/// Use C# destructor syntax for finalization code.
		/// This destructor will run only if the Dispose method
		/// does not get called.
		/// </summary>
		~MemoryFile()
		{
			Dispose(false);
		}

		#endregion

		#region IDisposable members

		/// <summary>
		/// Implements Dispose to release the memory stream.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			// This object will be cleaned up by the Dispose method.
			// Therefore, you should call GC.SupressFinalize to
			// take this object off the finalization queue
			// and prevent finalization code for this object
			// from executing a second time.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases the memory stream when called from user code and marks this file as disposed.
		/// </summary>
		/// <param name="disposing">If set to <b>true</b>, this method has been called directly or indirectly by a user's code. All managed and unmanaged resources will thus be freed.</param>
		private void Dispose(Boolean disposing)
		{
			// Check to see if Dispose has already been called.
			if ( !_disposed )
			{
				// If disposing equals true, dispose all managed
				// and unmanaged resources.
				if ( disposing && _stream != null )
				{
					// Dispose managed resources.
					_stream.Dispose();
				}
			}

			// Set even on the finalizer path, so later calls throw ObjectDisposedException
			// whichever path disposed the object.
			_disposed = true;
		}

		#endregion

		#region IEquatable<MemoryFile> members

		/// <summary>
		/// Determines whether the specified <see cref="IFile"/> object is equal to the current <see cref="MemoryFile"/> object.
		/// </summary>
		/// <param name="other">A <see cref="MemoryFile"/> object to compare to the current <see cref="MemoryFile"/> object.</param>
		/// <returns></returns>
		public override bool Equals(IFile other)
		{
			CheckIfObjectIsDisposed();

			var memoryFile = other as MemoryFile;

			if ( (object) memoryFile == null )
			{
				return false;
			}

			// _stream is null until Open, so the streams are compared by reference; two MemoryFiles
			// are equal only if they share one stream object.
			return _disposed.Equals(memoryFile._disposed) && base.Equals(other) && ReferenceEquals(_stream, memoryFile._stream);
		}

		/// <summary>
		/// Compares the current <see cref="MemoryFile"/> object with another <see cref="MemoryFile"/> object.
		/// </summary>
		/// <param name="file1">The first file to compare with the second one.</param>
		/// <param name="file2">The second file to compare with the first one.</param>
		/// <returns>
		/// <b>true</b> if the specified object is equal to the current object; otherwise, <b>false</b>.
		/// </returns>
		public static bool operator ==(MemoryFile file1, MemoryFile file2)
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
		/// Compares the current <see cref="MemoryFile"/> object with another <see cref="MemoryFile"/> object.
		/// </summary>
		/// <param name="file1">The first file to compare with the second one.</param>
		/// <param name="file2">The second file to compare with the first one.</param>
		/// <returns>
		/// <b>true</b> if the specified object is not equal to the current object; otherwise, <b>false</b>.
		/// </returns>
		public static bool operator !=(MemoryFile file1, MemoryFile file2)
		{
			return !( file1 == file2 );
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
			// Throws before the type check, so a disposed MemoryFile cannot even be compared with
			// null.
			CheckIfObjectIsDisposed();
			return Equals(obj as MemoryFile);
		}

		/// <summary>
		/// Serves as a hash function for a particular type. 
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="MemoryFile"/>.
		/// </returns>
		public override int GetHashCode()
		{
			CheckIfObjectIsDisposed();
			return base.GetHashCode();
		}

		#endregion

		#region IFile members

		public Stream Open(FileMode mode, FileAccess access)
		{
			CheckIfObjectIsDisposed();

			// Only OpenOrCreate with ReadWrite is accepted; any other mode or access throws
			// VirtualFileSystemException.
			if ( mode != FileMode.OpenOrCreate )
			{
				throw new VirtualFileSystemException(Resources.TheFilemode0IsNotSupportedForThisType, mode.ToString());
			}

			if ( access != FileAccess.ReadWrite )
			{
				throw new VirtualFileSystemException(Resources.TheFileAccess0IsNotSupportedForThisType, access.ToString());
			}

			// A stream closed by an earlier caller is replaced by a new one holding the same
			// content.
			if ( _stream == null || !_stream.CanRead )
			{
				byte[] content = _stream == null ? new byte[0] : ((MemoryStream) _stream).ToArray();
				_stream = new MemoryStream();
				_stream.Write(content, 0, content.Length);
			}

			// The stream is rewound, so every caller starts at the beginning.
			_stream.Position = 0;
			return _stream;
		}

		#endregion
	}
}
