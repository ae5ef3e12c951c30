/*
 * Turns string references into readable streams, optionally relative to an assembly, and accepts
 * extra file-system directories.
 */
using System.IO;
using System.Reflection;

namespace Valvavel.Core.Presentation.Lux
{
    public interface IFileReferenceResolverService
    {
        Stream GetStream(Assembly targetAssembly, string reference);
        Stream GetStream(string reference);
        void AddFileSystemDirectory(string directoryPath);
    }
}
