using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Valvavel.Core.Common.VirtualFileSystem
{
    /// <summary>
    /// Provides access to a virtual folder.
    /// </summary>
    public interface IVirtualFolder : IVirtualFileSystemEntry<IVirtualFolder>
    {
        #region Events

        /// <summary>
        /// Raised before the folder is removed from its parent.
        /// </summary>
        event EventHandler Removing;

        #endregion Events

        #region Properties

        /// <summary>
        /// Gets a list of all files in this folder.
        /// </summary>
        /// <value>The Files.</value>
        IList<IVirtualFile> Files { get; }

        /// <summary>
        /// Gets a list of all folders.
        /// </summary>
        IList<IVirtualFolder> Folders { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is allowed to mounted.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is mount allowed; otherwise, <c>false</c>.
        /// </value>
        bool IsMountAllowed { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is mounted.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is mounted; otherwise, <c>false</c>.
        /// </value>
        bool IsMounted { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is allowed to be unmounted.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is unmount allowed; otherwise, <c>false</c>.
        /// </value>
        bool IsUnmountAllowed { get; }

        /// <summary>
        /// Gets the <see cref="IVirtualFolder"/> with the specified name.
        /// </summary>
        IVirtualFolder this[string name] { get; }

        /// <summary>
        /// Gets the mounted folder.
        /// </summary>
        /// <value>The mounted folder.</value>
        IFolder MountedFolder { get; }

        /// <summary>
        /// Gets the parent folder.
        /// </summary>
        /// <value>The parent folder or null, if this folder is the root folder.</value>
        IVirtualFolder ParentFolder { get; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// With recursive set, caches of all subfolders are cleared as well.
        /// </summary>
        void ClearCache(bool recursive);

        IVirtualFile CreateFile(string name);

        IVirtualFolder CreateFolder(string name);

        /// <summary>
        /// Adds an existing folder as a child of this one without copying it.
        /// </summary>
        void CreateLink(IVirtualFolder folder);

        /// <summary>
        /// Adds an existing file as a child of this one without copying it.
        /// </summary>
        void CreateLink(IVirtualFile file);

        /// <summary>
        /// True for a file or a folder with this name.
        /// </summary>
        bool Exists(string name);

        bool ExistsFile(string name);

        bool ExistsFolder(string name);

        /// <summary>
        /// Throws if the file is not found; TryGetFile reports this instead.
        /// </summary>
        IVirtualFile GetFile(string name);

        IVirtualFolder GetFolder(string name);

        /// <summary>
        /// Mounting is only meaningful while IsMountAllowed is true.
        /// </summary>
        void MountFolder(IFolder folder);

        void RemoveFile(string name);

        void RemoveFolder(string name);

        /// <summary>
        /// With searchRecursively set, subfolders are searched too; an empty list means no match.
        /// </summary>
        IList<IVirtualFile> SearchFile(string name, bool searchRecursively);

        IList<IVirtualFile> SearchFile(string name);

        /// <summary>
        /// name is taken as a regular expression, not a literal file name.
        /// </summary>
        IList<IVirtualFile> SearchFileByRegularExpression(string name);

        /// <summary>
        /// The options are passed to the regular expression match.
        /// </summary>
        IList<IVirtualFile> SearchFileByRegularExpression(string name, RegexOptions options);

        bool TryGetFile(string name, out IVirtualFile file);

        bool TryGetFolder(string name, out IVirtualFolder folder);

        /// <summary>
        /// Only meaningful while IsUnmountAllowed is true; the virtual folder stays in the tree.
        /// </summary>
        void UnmountFolder();

        #endregion Methods
    }
}
