using System.Collections.Generic;

namespace Valvavel.Core.Common.VirtualFileSystem
{
    /// <summary>
    /// Represents a virtual file system, that gives access to the underlaying <see cref="RootFolder"/>.
    /// </summary>
    /// <remarks>Most applications should only use one <see cref="IVirtualFileSystem"/> instance, if
    /// one of the virtual folders need an unmounted folder, just create a new instance of the needed folder type.</remarks>
    public interface IVirtualFileSystem
    {
        /// <summary>
        /// How long lookups stay cached; ClearCache on a folder drops entries early.
        /// </summary>
        int CacheDuration { get; set; }
        /// <summary>
        /// The top of the tree that names are resolved against.
        /// </summary>
        IVirtualFolder RootFolder { get; }
        /// <summary>
        /// Folders tried in list order when resolving a name, so the first match wins.
        /// </summary>
        IList<IVirtualFolder> SearchPath { get; }

        /// <summary>
        /// pos is a zero based index into SearchPath.
        /// </summary>
        void AddSearchPath(int pos, IVirtualFolder virtualFolder);

        void AddSearchPath(IVirtualFolder virtualFolder);

        void ClearSearchPath();

        /// <summary>
        /// Checks by name against the root and search path.
        /// </summary>
        bool ExistsFile(string name);

        bool ExistsFolder(string name);

        /// <summary>
        /// Throws if the file is not found; TryGetFile reports this instead.
        /// </summary>
        IVirtualFile GetFile(string name);

        /// <summary>
        /// Returns false instead of throwing when no file matches.
        /// </summary>
        bool TryGetFile(string name, out IVirtualFile file);

        /// <summary>
        /// Throws if the folder is not found; TryGetFolder reports this instead.
        /// </summary>
        IVirtualFolder GetFolder(string name);

        /// <summary>
        /// Returns false instead of throwing when no folder matches.
        /// </summary>
        bool TryGetFolder(string name, out IVirtualFolder folder);

        /// <summary>
        /// Moves an existing search path entry to the index pos, changing which folder wins.
        /// </summary>
        void MoveSearchPath(int pos, IVirtualFolder vFolder);

        /// <summary>
        /// Removes the folder from SearchPath without deleting it.
        /// </summary>
        void RemoveSearchPath(IVirtualFolder vFolder);
    }
}
