#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using VALVAVEL.Core.Diagnostics.LoggingV4;
using Valvavel.Core.Common.Properties;

#endregion Using Directives

namespace Valvavel.Core.Common.VirtualFileSystem
{
    /// <summary>
    /// A folder in the virtual file system.
    /// </summary>
    public class VirtualFolder : VirtualFileSystemEntry<IVirtualFolder>, IVirtualFolder
    {
        #region Private Fields

        /// <summary>
        /// Dictionary of all files and their names.
        /// </summary>
        private readonly EquatableDictionary<string, IVirtualFile> _fileDictionary;

        /// <summary>
        /// List of all files which are mounted to this folder.
        /// </summary>
        private readonly EquatableCollection<IVirtualFile> _files;

        /// <summary>
        /// Dicitionary of all folders and their name.
        /// </summary>
        private readonly EquatableDictionary<string, IVirtualFolder> _folderDictionary;

        /// <summary>
        /// List of all folders which are mounted to this folder.
        /// </summary>
        private readonly EquatableCollection<IVirtualFolder> _folders;

        /// <summary>
        /// The parent folder for this folder object.
        /// </summary>
        private readonly IVirtualFolder _parentFolder;

        /// <summary>
        /// The virtual file system for this folder.
        /// </summary>
        private readonly IVirtualFileSystem _vfs;

        /// <summary>
        /// Whether the files of the mounted folder are cached.
        /// </summary>
        private bool _areFilesCached;

        /// <summary>
        /// Whether the folders of the mounted folder are cached.
        /// </summary>
        private bool _areFoldersCached;

        /// <summary>
        /// Timestamp for last file cache refresh.
        /// </summary>
        private DateTime _fileCacheTime;

        /// <summary>
        /// Timestamp for last folder cache refresh.
        /// </summary>
        private DateTime _folderCacheTime;

        /// <summary>
        /// The folder object mounted to this virtual folder.
        /// </summary>
        private IFolder _mountedFolder;

        /// <summary>
        /// The files and folders loaded from the mounted folder; only these are dropped when the
        /// cache expires.
        /// </summary>
        private readonly List<IVirtualFile> _cachedFiles = new List<IVirtualFile>();
        private readonly List<IVirtualFolder> _cachedFolders = new List<IVirtualFolder>();

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the VirtualFolder class.
        /// </summary>
        public VirtualFolder(IVirtualFileSystem vfs)
            : this(vfs, VirtualFileSystem.FolderSeparator.ToString(), null, true)
        {
        }

        #endregion Public Constructors

        #region Private Constructors

        /// <summary>
        /// Initializes a new instance of the VirtualFolder class.
        /// </summary>
        private VirtualFolder(IVirtualFileSystem vfs, string name, IVirtualFolder parentFolder)
            : this(vfs, name, parentFolder, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the VirtualFolder class.
        /// </summary>
        private VirtualFolder(IVirtualFileSystem vfs, string name, IVirtualFolder parentFolder, bool isRootFolder)
        {
            if (vfs == null)
            {
                throw new ArgumentNullException("vfs");
            }

            // A root folder may be built with a null name and parent; its name and full name are
            // always the folder separator.
            if (!isRootFolder)
            {
                if (name == null)
                {
                    throw new ArgumentNullException("name");
                }

                if (name.Length == 0)
                {
                    throw new ArgumentException("name");
                }

                if (parentFolder == null)
                {
                    throw new ArgumentNullException("parentFolder");
                }
            }

            _vfs = vfs;
            _parentFolder = parentFolder;

            _folders = new EquatableCollection<IVirtualFolder>();
            _folderDictionary = new EquatableDictionary<string, IVirtualFolder>();

            _files = new EquatableCollection<IVirtualFile>();
            _fileDictionary = new EquatableDictionary<string, IVirtualFile>();

            // Only a folder with a parent gets the given name; a null parent makes this a root
            // even if a name was passed.
            if (_parentFolder != null)
            {
                Name = name;
                // The full name is fixed here from the parent's full name, so it is not updated if
                // the parent changes later.
                FullName = VirtualFileSystem.CombinePath(_parentFolder.FullName, name);
            }
            else
            {
                Name = VirtualFileSystem.FolderSeparator.ToString();
                FullName = VirtualFileSystem.FolderSeparator.ToString();
            }
        }

        #endregion Private Constructors

        #region Public Events

        /// <summary>
        /// Event to be fired on Remove.
        /// </summary>
        public event EventHandler Removing;

        #endregion Public Events

        #region Public Properties

        /// <summary>
        /// Gets the collection of files for this folder.
        /// </summary>
        public IList<IVirtualFile> Files
        {
            get
            {
                // For a mounted folder this first lists the real folder, so the list returned can
                // change after the cache expires.
                UpdateFileCache();
                return _files;
            }
        }

        /// <summary>
        /// Gets the collection of folders for this folder.
        /// </summary>
        public IList<IVirtualFolder> Folders
        {
            get
            {
                UpdateFolderCache();
                return _folders;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is mount allowed.
        /// </summary>
        public bool IsMountAllowed
        {
            // Checks the raw lists without refreshing them, so an expired but not yet cleared
            // cache still blocks a mount.
            get { return _mountedFolder == null && _folders.Count == 0 && _files.Count == 0; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is mounted.
        /// </summary>
        public bool IsMounted
        {
            get { return _mountedFolder != null; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is unmount allowed.
        /// </summary>
        public bool IsUnmountAllowed
        {
            get { return IsMounted; }
        }

        /// <summary>
        /// Retrieve folders from this folder by name.
        /// </summary>
        public IVirtualFolder this[string name]
        {
            get
            {
                if (name == null)
                {
                    throw new ArgumentNullException("name");
                }

                if (name.Length == 0)
                {
                    throw new ArgumentException(Resources.ParameterNameMustNotBeEmpty);
                }

                if (VirtualFileSystem.IsAbsolutePath(name))
                {
                    throw new ArgumentException(Resources.NameIsAAbsolutPath);
                }

                return GetFolder(name);
            }
        }

        /// <summary>
        /// Gets the mounted folder.
        /// </summary>
        public IFolder MountedFolder
        {
            get { return _mountedFolder; }
        }

        /// <summary>
        /// Gets the parent folder.
        /// </summary>
        public IVirtualFolder ParentFolder
        {
            get { return _parentFolder; }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Clears the cache.
        /// </summary>
        public void ClearCache(bool recursive)
        {
            // Children are visited through Folders, which may first fill this folder's cache
            // before it is cleared below.
            if (recursive)
            {
                foreach (var folder in Folders)
                {
                    folder.ClearCache(true);
                }
            }

            // Entries added by hand to an unmounted folder are kept; only cached entries of a
            // mounted folder are dropped.
            if (IsMounted)
            {
                if (_areFoldersCached)
                {
                    _folders.Clear();
                    _folderDictionary.Clear();
                    _areFoldersCached = false;
                    // Resetting the time to the minimum makes any later expiry check treat the
                    // cache as stale at once.
                    _folderCacheTime = DateTime.MinValue;
                }

                if (_areFilesCached)
                {
                    _files.Clear();
                    _fileDictionary.Clear();
                    _areFilesCached = false;
                    _fileCacheTime = DateTime.MinValue;
                }
            }
        }

        /// <summary>
        /// Compares the specified folder1.
        /// </summary>
        /// <param name="folder1">The folder1.</param>
        /// <param name="folder2">The folder2.</param>
        public static int Compare(VirtualFolder folder1, VirtualFolder folder2)
        {
            if (folder1 == null)
            {
                throw new ArgumentNullException("folder1");
            }

            if (folder2 == null)
            {
                throw new ArgumentNullException("folder2");
            }

            return string.Compare(folder1.Name, folder2.Name);
        }

        /// <summary>
        /// Determines whether [is not equal operator overload] [the specified folder1].
        /// </summary>
        /// <param name="folder1">The folder1.</param>
        /// <param name="folder2">The folder2.</param>
        public static bool operator !=(VirtualFolder folder1, VirtualFolder folder2)
        {
            return !(folder1 == folder2);
        }

        /// <summary>
        /// Determines whether [is equal operator overload] [the specified folder1].
        /// </summary>
        /// <param name="folder1">The folder1.</param>
        /// <param name="folder2">The folder2.</param>
        public static bool operator ==(VirtualFolder folder1, VirtualFolder folder2)
        {
            // Casting to object compares references, so this does not call the overloaded operator
            // again.
            if ((object)folder1 == (object)folder2)
            {
                return true;
            }

            // If folder2 is null but folder1 is not, Equals below handles it; if folder1 is null,
            // folder2 cannot be.
            if ((object)folder1 == null && (object)folder2 != null)
            {
                return false;
            }

            return folder1.Equals(folder2);
        }

        /// <summary>
        /// Determines whether [is bigger operator overload] [the specified folder1].
        /// </summary>
        /// <param name="folder1">The folder1.</param>
        /// <param name="folder2">The folder2.</param>
        public static bool operator >(VirtualFolder folder1, VirtualFolder folder2)
        {
            // Here == is the overload above, so a null check goes through it rather than a plain
            // reference test.
            if (folder1 == null)
            {
                throw new ArgumentNullException("folder1");
            }
            if (folder2 == null)
            {
                throw new ArgumentNullException("folder2");
            }

            return string.Compare(folder1.Name, folder2.Name) > 0;
        }

        /// <summary>
        /// Determines whether [is smaller operator overload] [the specified folder1].
        /// </summary>
        /// <param name="folder1">The folder1.</param>
        /// <param name="folder2">The folder2.</param>
        public static bool operator <(VirtualFolder folder1, VirtualFolder folder2)
        {
            if (folder1 == null)
            {
                throw new ArgumentNullException("folder1");
            }

            if (folder2 == null)
            {
                throw new ArgumentNullException("folder2");
            }

            return string.Compare(folder1.Name, folder2.Name) < 0;
        }

        /// <summary>
        /// Creates a file with the specified name.
        /// </summary>
        /// <param name="name">The name.</param>
        public IVirtualFile CreateFile(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            if (name.Length == 0)
            {
                throw new ArgumentException(Resources.ParameterNameMustNotBeEmpty);
            }

            // A file name must be a single element; nested paths are only accepted for folders.
            if (name.Contains(VirtualFileSystem.FolderSeparator.ToString()))
            {
                throw new ArgumentException(Resources.ParameterNameContainsTheFolderSeparator);
            }

            // Filling the cache first makes a name taken by the mounted real folder count as
            // already existing.
            CheckFileCache();

            if (_fileDictionary.ContainsKey(name))
            {
                throw new VirtualFileSystemException(Resources.TheFile0AlreadyExists, name);
            }

            IVirtualFile virtualFile = new VirtualFile(name, this);
            _fileDictionary.Add(name, virtualFile);
            _files.Add(virtualFile);

            return virtualFile;
        }

        /// <summary>
        /// Creates the folder with the specified name.
        /// </summary>
        /// <param name="name">The name.</param>
        public IVirtualFolder CreateFolder(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            if (name.Length == 0)
            {
                throw new ArgumentException(Resources.ParameterNameMustNotBeEmpty);
            }

            if (VirtualFileSystem.IsAbsolutePath(name))
            {
                throw new ArgumentException();
            }

            CheckFolderCache();

            // A nested name such as "a/b/c" creates "a" here and passes "b/c" to the new folder,
            // one level per call.
            string[] pathElements = VirtualFileSystem.GetNestedPathAsArray(name);

            // Only the first element is checked, so an existing top folder makes the whole nested
            // create fail.
            if (_folderDictionary.ContainsKey(pathElements[0]))
            {
                throw new VirtualFileSystemException(Resources.TheFolder0AlreadyExists, pathElements[0]);
            }

            IVirtualFolder folder = new VirtualFolder(_vfs, pathElements[0], this);

            // The new folder is registered before its children are created; if a child create
            // throws, "a" stays added.
            _folderDictionary.Add(pathElements[0], folder);
            _folders.Add(folder);

            if (pathElements.Length > 1)
            {
                folder.CreateFolder(BuildRemainingPath(pathElements));
            }

            return folder;
        }

        /// <summary>
        /// Creates the link.
        /// </summary>
        /// <param name="folder">The folder.</param>
        public void CreateLink(IVirtualFolder folder)
        {
            if (folder == null)
            {
                throw new ArgumentNullException("folder");
            }

            // A link keeps the linked folder's own parent and full name; only this folder's lists
            // refer to it.
            if (ExistsFolder(folder.Name))
            {
                throw new VirtualFileSystemException(Resources.TheFolder0AlreadyExists, folder.Name);
            }

            _folders.Add(folder);
            _folderDictionary.Add(folder.Name, folder);
            // When the linked folder raises Removing, it is taken out of this folder's lists as
            // well.
            folder.Removing += folder_Removing;
        }

        /// <summary>
        /// Creates the symlink.
        /// </summary>
        /// <param name="file">The file.</param>
        public void CreateLink(IVirtualFile file)
        {
            if (file == null)
            {
                throw new ArgumentNullException("file");
            }

            if (ExistsFile(file.Name))
            {
                throw new VirtualFileSystemException(Resources.TheFile0AlreadyExists, file.Name);
            }

            _files.Add(file);
            _fileDictionary.Add(file.Name, file);
            file.Removing += file_Removing;
        }

        /// <summary>
        /// Checks whether this instance is equal to the other virtual folder.
        /// </summary>
        public override bool Equals(IVirtualFolder other)
        {
            var folder = other as VirtualFolder;
            if (folder == null)
            {
                return (false);
            }
            if ((object)folder == this)
            {
                return (true);
            }

            // Equality compares cache flags and contents as well as identity fields, so two
            // folders can stop being equal once one cache is refreshed.
            return (_areFilesCached.Equals(folder._areFilesCached) &&
                    _areFoldersCached.Equals(folder._areFoldersCached) &&
                    _mountedFolder == folder._mountedFolder &&
                    base.Equals(other) &&
                    _parentFolder == folder._parentFolder &&
                    _vfs.Equals(folder._vfs) &&
                    _folders.Equals(folder._folders) &&
                    _files.Equals(folder._files) &&
                    _fileDictionary.Equals(folder._fileDictionary) &&
                    _folderDictionary.Equals(folder._folderDictionary));
        }

        /// <summary>
        /// Checks if a virtual folder or virtual file with a specific name exists.
        /// </summary>
        public bool Exists(string name)
        {
            // A null or empty name returns false here, while GetFile and GetFolder throw for the
            // same input.
            if (String.IsNullOrEmpty(name))
            {
                return false;
            }

            return (ExistsFolder(name) || ExistsFile(name));
        }

        /// <summary>
        /// Checks whether a virtual file with a specific name exists.
        /// </summary>
        /// <param name="name">The name.</param>
        public bool ExistsFile(string name)
        {
            if (String.IsNullOrEmpty(name))
            {
                return false;
            }

            CheckFileCache();


            // Looks only at direct files; a path with separators never matches.
            return _fileDictionary.ContainsKey(name);
        }

        /// <summary>
        /// Checks whether a virtual folder with a specific name exists.
        /// </summary>
        /// <param name="name">The name.</param>
        public bool ExistsFolder(string name)
        {
            if (String.IsNullOrEmpty(name))
            {
                return false;
            }

            CheckFolderCache();
            return _folderDictionary.ContainsKey(name);
        }

        /// <summary>
        /// Retrieves a virtual file from the VirtualFileSystem by its name.
        /// </summary>
        /// <param name="name">The name.</param>
        public IVirtualFile GetFile(string name)
        {
            IVirtualFile file;
            if (TryGetFile(name, out file))
            {
                return (file);
            }

            throw new VirtualFileSystemException(
                Resources.FileNotFoundEitherTheFileDoesnTExistOrTheDefaultNamespaceWasNotSetCorrectly,
                new FileNotFoundException(name));
        }

        /// <summary>
        /// Retrieves a virtual folder from the VirtualFileSystem by its name.
        /// </summary>
        /// <param name="name">The name.</param>
        public IVirtualFolder GetFolder(string name)
        {
            IVirtualFolder folder;
            if (TryGetFolder(name, out folder))
            {
                return (folder);
            }

            // Throws when TryGetFolder returns false, which includes a ".." on the root folder.
            throw new VirtualFileSystemException(Resources.Folder0NotFound, name);
        }

        /// <summary>
        /// Mounts a folder to this position in the virtual folder system.
        /// </summary>
        /// <param name="folder">The folder.</param>
        public void MountFolder(IFolder folder)
        {
            if (folder == null)
            {
                throw new ArgumentNullException("folder");
            }

            // Any expired cache is dropped before the check, so stale cached folders do not block
            // a new mount.
            InvalidateCache();

            // Folders and files already present both block a mount here, as IsMountAllowed says.
            if (!IsMountAllowed)
            {
                throw new VirtualFileSystemException(Resources.MountOfVirtualFolderNotAllowedReason0, Resources.FolderAlreadyMounted);
            }

            _mountedFolder = folder;
        }

        /// <summary>
        /// Removes a file by its name.
        /// </summary>
        /// <param name="name">The name.</param>
        public void RemoveFile(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            if (name.Length == 0)
            {
                throw new ArgumentException(Resources.ParameterNameMustNotBeEmpty);
            }

            CheckFileCache();

            if (!_fileDictionary.ContainsKey(name))
            {
                throw new VirtualFileSystemException(
                    Resources.FileNotFoundEitherTheFileDoesnTExistOrTheDefaultNamespaceWasNotSetCorrectly,
                    new FileNotFoundException(name));
            }

            IVirtualFile file = _fileDictionary[name];


            // The entry leaves this folder's lists before Remove is called, so any handler that
            // removes by name finds nothing left to remove.
            _files.Remove(file);
            _fileDictionary.Remove(name);

            // Only files owned by this folder raise Removing; linked files are just unlinked.
            if (ReferenceEquals(file.ParentFolder, this))
            {
                file.Remove();
            }
            else
            {
                file.Removing -= file_Removing;
            }
        }

        /// <summary>
        /// Removes a folder by its name.
        /// </summary>
        /// <param name="name">The name.</param>
        public void RemoveFolder(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            if (name.Length == 0)
            {
                throw new ArgumentException(Resources.ParameterNameMustNotBeEmpty);
            }

            CheckFolderCache();

            if (!_folderDictionary.ContainsKey(name))
            {
                throw new VirtualFileSystemException(Resources.Folder0NotFound, name);
            }

            IVirtualFolder folder = _folderDictionary[name];

            _folders.Remove(folder);
            _folderDictionary.Remove(name);

            // Only VirtualFolder instances owned by this folder raise Removing; linked folders are
            // just unlinked from this folder.
            var virtualFolder = folder as VirtualFolder;
            if (virtualFolder != null && ReferenceEquals(virtualFolder.ParentFolder, this))
            {
                virtualFolder.Remove();
            }
            else
            {
                folder.Removing -= folder_Removing;
            }
        }

        /// <summary>
        /// Retrieves all files with a specific name from all virtual folders.
        /// </summary>
        /// <param name="name">The name.</param>
        public IList<IVirtualFile> SearchFile(string name)
        {
            return SearchFile(name, false);
        }

        /// <summary>
        /// Retrieves all files with a specific name from all virtual folders.
        /// </summary>
        /// <param name="name">The name.</param>
        public IList<IVirtualFile> SearchFile(string name, bool searchRecursively)
        {
            // Turns a wildcard into an anchored pattern: "*.xml" becomes "^.*\.xml$" and "a?.txt"
            // becomes "^a.\.txt$". Only the dot is escaped, so other regex characters in the name
            // keep their regex meaning. A null name throws NullReferenceException here, not
            // ArgumentNullException.
            return (SearchFileInFolder(
                        this,
                        "^" + name.Replace(".", "\\.").Replace("?", ".").Replace("*", ".*") + "$",
                        RegexOptions.None,
                        searchRecursively ? SearchMode.Recursive : SearchMode.None));
        }

        /// <summary>
        /// Retrieves all files with a specific name from all virtual folders using a regular expression.
        /// </summary>
        /// <param name="name">The name.</param>
        public IList<IVirtualFile> SearchFileByRegularExpression(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            if (name.Length == 0)
            {
                throw new ArgumentException(Resources.ParameterNameMustNotBeEmpty);
            }

            return (SearchFileByRegularExpression(name, RegexOptions.None));
        }

        /// <summary>
        /// Retrieves all files with a specific name from all virtual folders using a regular expression.
        /// </summary>
        /// <param name="name">The name.</param>
        public IList<IVirtualFile> SearchFileByRegularExpression(string name, RegexOptions options)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            if (name.Length == 0)
            {
                throw new ArgumentException(Resources.ParameterNameMustNotBeEmpty);
            }

            // Regular expression searches always descend into all subfolders.
            return (SearchFileInFolder(this, name, options, SearchMode.Recursive));
        }

        /// <summary>
        /// Tries to retrieves a file from the VirtualFileSystem by its name.
        /// </summary>
        public bool TryGetFile(string name, out IVirtualFile file)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            if (name.Length == 0)
            {
                throw new ArgumentException(Resources.ParameterNameMustNotBeEmpty);
            }

            CheckFileCache();

            return _fileDictionary.TryGetValue(name, out file);
        }

        /// <summary>
        /// Tries to retrieves a folder from the VirtualFileSystem by its name.
        /// </summary>
        public bool TryGetFolder(string name, out IVirtualFolder folder)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            if (name.Length == 0)
            {
                throw new ArgumentException(Resources.ParameterNameMustNotBeEmpty);
            }

            // Check for absolute path
            if (name.StartsWith(VirtualFileSystem.FolderSeparator.ToString()))
            {
                // A leading separator is dropped, so "/a" is looked up relative to this folder,
                // not from the root.
                name = name.Substring(1);
            }

            CheckFolderCache();

            string[] pathElements = VirtualFileSystem.GetNestedPathAsArray(name);

            string remainingPath;

            // "." - folder refers to the folder itself
            if (pathElements[0] == VirtualFileSystem.DirectoryHoldString)
            {
                remainingPath = BuildRemainingPath(pathElements);

                if (String.IsNullOrEmpty(remainingPath))
                {
                    folder = this;
                    return true;
                }

                return TryGetFolder(remainingPath, out folder);
            }

            // ".." - refers to the parent folder of this folder
            if (pathElements[0] == VirtualFileSystem.DirectoryGoUpString)
            {
                // ".." on the root folder fails without logging.
                if (ParentFolder == null)
                {
                    folder = null;
                    return false;
                }

                remainingPath = BuildRemainingPath(pathElements);

                if (String.IsNullOrEmpty(remainingPath))
                {
                    folder = ParentFolder;
                    return true;
                }

                // The rest of the path is resolved from the parent, so "../b" finds a sibling
                // folder.
                return ParentFolder.TryGetFolder(remainingPath, out folder);
            }

            // upper folder name in dictionary
            if (!_folderDictionary.ContainsKey(pathElements[0]))
            {
                LogManager.GetCurrentClassLogger().Warn("Folder '{0}' not found in VirtualFileSystem for Fullname '{1}'", pathElements[0], name);
                folder = null;
                return false;
            }

            // if just the one element, we're done
            if (pathElements.Length == 1)
            {
                folder = _folderDictionary[pathElements[0]];
                return true;
            }

            // else it's nested path
            remainingPath = BuildRemainingPath(pathElements);

            // A trailing separator, as in "a/", leaves an empty remainder and the lookup fails.
            if (String.IsNullOrEmpty(remainingPath))
            {
                LogManager.GetCurrentClassLogger().Warn("Folder '{0}' not found in VirtualFileSystem for Fullname '{1}'", remainingPath, name);
                folder = null;
                return false;
            }

            return _folderDictionary[pathElements[0]].TryGetFolder(remainingPath, out folder);
        }

        /// <summary>
        /// Unmounts the currently mounted folder from this.
        /// </summary>
        public void UnmountFolder()
        {
            // Unmounting drops all entries, including any created or linked by hand after the
            // mount.
            _mountedFolder = null;
            _areFoldersCached = false;
            _areFilesCached = false;

            _folderDictionary.Clear();
            _folders.Clear();

            _fileDictionary.Clear();
            _files.Clear();
        }

        /// <summary>
        /// Returns the name of this folder.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Builds the remaining path.
        /// </summary>
        /// <param name="pathElements">The path elements.</param>
        private static string BuildRemainingPath(string[] pathElements)
        {
            // Element 0 is dropped. For ["a","b","c"] this returns "b/c", and for ["a"] "".
            if (pathElements.Length < 2)
            {
                return string.Empty;
            }

            var builder = new StringBuilder(pathElements[1]);
            for (int i = 2; i < pathElements.Length; ++i)
            {
                builder.Append(VirtualFileSystem.FolderSeparator);
                builder.Append(pathElements[i]);
            }

            return (builder.ToString());
        }

        /// <summary>
        /// Retrieves all files with a specific name from all virtual folders.
        /// </summary>
        /// <param name="folder">The folder.</param>
        /// <param name="name">The name.</param>
        private static EquatableCollection<IVirtualFile> SearchFileInFolder(IVirtualFolder folder, string name, RegexOptions options, SearchMode searchMode)
        {
            if (folder == null)
            {
                throw new ArgumentNullException("folder");
            }

            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            var files = new EquatableCollection<IVirtualFile>();

            // Subfolder matches are collected first, so deeper files come before this folder's
            // files in the result.
            if (searchMode == SearchMode.Recursive)
            {
                foreach (var subfolder in folder.Folders)
                {
                    foreach (IVirtualFile virtualFile in SearchFileInFolder(subfolder, name, options, SearchMode.Recursive))
                    {
                        files.Add(virtualFile);
                    }
                }
            }

            // The pattern is compiled again for every folder visited in a recursive search.
            var r = new Regex(name, options | RegexOptions.Compiled);
            foreach (var virtualFile in folder.Files)
            {
                if (r.IsMatch(virtualFile.Name))
                {
                    files.Add(virtualFile);
                }
            }

            return (files);
        }

        #endregion Private Methods

        #region Public methods

        public override bool Equals(object obj)
        {
            return Equals(obj as IVirtualFolder);
        }

        public override int GetHashCode()
        {
            // The hash uses only the base state, while Equals also compares caches, so equal
            // folders always have the same hash.
            return base.GetHashCode();
        }

        /// <summary>
        /// Raises the <see cref="Removing"/> event.
        /// </summary>
        protected void OnRemoving()
        {
            EventHandler removing = Removing;
            if (removing != null)
            {
                // The handler gets null event arguments, not EventArgs.Empty.
                removing(this, null);
            }
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Called when [file removing].
        /// </summary>
        private void file_Removing(object sender, EventArgs e)
        {
            var vfsfile = sender as IVirtualFile;
            if (vfsfile == null)
            {
                return;
            }

            _files.Remove(vfsfile);
            _fileDictionary.Remove(vfsfile.Name);
        }

        /// <summary>
        /// Called when [folder removing].
        /// </summary>
        private void folder_Removing(object sender, EventArgs e)
        {
            var vfsfolder = sender as IVirtualFolder;
            if (vfsfolder == null)
            {
                return;
            }

            _folders.Remove(vfsfolder);
            _folderDictionary.Remove(vfsfolder.Name);
        }

        /// <summary>
        /// Invalidates the cache.
        /// </summary>
        private void InvalidateCache()
        {
            if (_areFilesCached)
            {
                // CacheDuration is in minutes: with 5, a cache filled at 10:00 counts as expired
                // after 10:05. DateTime.Now is local time, so a clock change can expire it early
                // or late.
                if (_fileCacheTime.AddMinutes(_vfs.CacheDuration) < DateTime.Now)
                {
                    _areFilesCached = false;
                    // Files created or linked here are kept.
                    foreach (IVirtualFile file in _cachedFiles)
                    {
                        if (_files.Remove(file))
                        {
                            _fileDictionary.Remove(file.Name);
                        }
                    }
                }
            }

            if (_areFoldersCached)
            {
                if (_folderCacheTime.AddMinutes(_vfs.CacheDuration) < DateTime.Now)
                {
                    _areFoldersCached = false;
                    foreach (IVirtualFolder folder in _cachedFolders)
                    {
                        if (_folders.Remove(folder))
                        {
                            _folderDictionary.Remove(folder.Name);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="Removing"/> event.
        /// </summary>
        private void Remove()
        {
            OnRemoving();
        }

        private void CheckFileCache()
        {
            // Expired entries are cleared before the refill check, so a stale cache is rebuilt on
            // this call.
            InvalidateCache();

            if (IsMounted)
            {
                if (!_areFilesCached)
                {
                    UpdateFileCache();
                }
            }
        }

        private void CheckFolderCache()
        {
            InvalidateCache();

            if (IsMounted)
            {
                if (!_areFoldersCached)
                {
                    UpdateFolderCache();
                }
            }
        }

        private void UpdateFileCache()
        {
            InvalidateCache();

            if (IsMounted)
            {
                if (!_areFilesCached)
                {
                    _cachedFiles.Clear();
                    foreach (IFile file in _mountedFolder.Files)
                    {
                        // Names already present are skipped, so a real file never replaces a
                        // virtual entry of the same name.
                        if (!_fileDictionary.ContainsKey(file.Name))
                        {
                            var virtualFile = new VirtualFile(file.Name, this);
                            _files.Add(virtualFile);
                            _fileDictionary.Add(virtualFile.Name, virtualFile);
                            _cachedFiles.Add(virtualFile);
                            virtualFile.MountFile(file);
                        }
                    }

                    _areFilesCached = true;
                    _fileCacheTime = DateTime.Now;
                }
            }
        }

        private void UpdateFolderCache()
        {
            InvalidateCache();

            if (IsMounted)
            {
                if (!_areFoldersCached)
                {
                    _cachedFolders.Clear();
                    foreach (IFolder folder in _mountedFolder.Folders)
                    {
                        if (!_folderDictionary.ContainsKey(folder.Name))
                        {
                            var virtualFolder = new VirtualFolder(_vfs, folder.Name, this);
                            _folders.Add(virtualFolder);
                            _folderDictionary.Add(virtualFolder.Name, virtualFolder);
                            _cachedFolders.Add(virtualFolder);
                            // Each new subfolder mounts its real folder and loads its own children
                            // only when they are first accessed.
                            virtualFolder.MountFolder(folder);
                        }
                    }

                    _areFoldersCached = true;
                    _folderCacheTime = DateTime.Now;
                }
            }
        }

        #endregion Private methods

        #region Private enumerator

        /// <summary>
        /// Whether a search descends into subfolders.
        /// </summary>
        private enum SearchMode
        {
            None = 0,

            Recursive = 1
        }

        #endregion Private enumerator
    }
}
