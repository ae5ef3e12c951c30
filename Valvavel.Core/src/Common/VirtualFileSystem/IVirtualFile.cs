/*
 * A virtual file within a parent folder that can have a real IFile mounted and unmounted, be
 * opened as a stream or removed, and exposes a Removing event.
 */
using System;
using System.IO;

namespace Valvavel.Core.Common.VirtualFileSystem
{
	/// <summary>
	/// Provides access to a virtual file.
	/// </summary>
	public interface IVirtualFile : IDisposable, IVirtualFileSystemEntry<IVirtualFile>
	{
		#region Events
		event EventHandler Removing;
		#endregion

		#region Properties
		IVirtualFolder ParentFolder { get; }
		#endregion

		#region Methods
		bool IsMounted();
		void MountFile(IFile file);
		Stream Open(FileMode mode, FileAccess access);
		void Remove();
		void UnmountFile();
		#endregion
	}
}
