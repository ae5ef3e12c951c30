/*
 * A file entry that opens as a Stream with a mode and access.
 */
using System.IO;

namespace Valvavel.Core.Common.VirtualFileSystem
{
    public interface IFile : IVirtualFileSystemEntry<IFile>
    {
        Stream Open(FileMode mode, FileAccess access);
    }
}
