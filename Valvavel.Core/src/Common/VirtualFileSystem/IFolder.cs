/*
 * A folder entry that lists its files and its subfolders.
 */
using System.Collections.Generic;

namespace Valvavel.Core.Common.VirtualFileSystem
{
	public interface IFolder : IVirtualFileSystemEntry<IFolder>
	{
		IEnumerable<IFile> Files { get; }

		IEnumerable<IFolder> Folders { get; }
	}
}
