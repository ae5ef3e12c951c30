/*
 * Resolves file references through a virtual file system: each instance builds its own
 * VirtualFileSystem, wraps it in a VfsLegacyHelper, and forwards every interface method unchanged
 * to that helper.
 */
using System.IO;
using System.Reflection;
using Valvavel.Core.Common.VirtualFileSystem;

namespace Valvavel.Core.Presentation.Lux
{
    public class VfsReferenceResolverService : IFileReferenceResolverService
    {
        /// <summary>
        /// Kept only to hand to the helper; no method in this class reads it directly.
        /// </summary>
        private readonly IVirtualFileSystem _vfs;
        private readonly VfsLegacyHelper _vfsLegacyHelper;
        public VfsReferenceResolverService()
        {
            // The helper is built from this field, so the file system must be created first.
            _vfs = new Valvavel.Core.Common.VirtualFileSystem.VirtualFileSystem();
            _vfsLegacyHelper = new Valvavel.Core.Common.VirtualFileSystem.VfsLegacyHelper(_vfs);
        }
        public Stream GetStream(Assembly targetAssembly, string reference)
        {
            return _vfsLegacyHelper.GetStream(targetAssembly, reference);
        }

        public Stream GetStream(string reference)
        {
            return _vfsLegacyHelper.GetStream(reference);
        }

        public void AddFileSystemDirectory(string directoryPath)
        {
            _vfsLegacyHelper.AddFileSystemDirectory(directoryPath);
        }
    }
}
