/*
 * Models one folder of an in-memory tree whose entries come from two sources: folders and files
 * created or linked here, and entries loaded lazily from a mounted IFolder. Each kind of entry is
 * held in a list that keeps insertion order and a name-keyed dictionary for lookup, and changes
 * update both together. Most reads first run InvalidateCache, which drops mounted entries older
 * than the file system's CacheDuration minutes, and then reload them through UpdateFileCache or
 * UpdateFolderCache. Nested paths are resolved one element at a time by handing the rest of the
 * path to the child or parent folder. Removals reach folders that linked an entry through the
 * Removing event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Text;
using Valvavel.Core.v4.Properties;

namespace Valvavel.Core.Common.VirtualFileSystem
{
    /// <summary>
    /// Provides a virtual folder.
    /// </summary>
    public class VirtualFolder : VirtualFileSystemEntry<IVirtualFolder>, IVirtualFolder
    {
        #region Fields

        /// <summary>
        /// Maps each file name to its entry and is paired with _files, which keeps insertion order
        /// for the Files property. Duplicate checks, lookups and removals all go through this
        /// dictionary, so a name can appear at most once per folder.
        /// </summary>
        private readonly EquatableDictionary<string, IVirtualFile> _fileDictionary;
        private readonly EquatableCollection<IVirtualFile> _files;
        /// <summary>
        /// Same pairing for child folders. Only single names are keys here: for 'a/b' the key 'a'
        /// is looked up, and the rest of the path is passed to that child.
        /// </summary>
        private readonly EquatableDictionary<string, IVirtualFolder> _folderDictionary;
        private readonly EquatableCollection<IVirtualFolder> _folders;
        /// <summary>
        /// Null only for the root. The public constructor passes null, and the private constructor
        /// rejects null whenever isRootFolder is false. '..' lookups fail when they reach a null
        /// parent.
        /// </summary>
        private readonly IVirtualFolder _parentFolder;
        /// <summary>
        /// Read for CacheDuration on every expiry check and handed to each child folder created
        /// here, so the whole tree follows one setting.
        /// </summary>
        private readonly IVirtualFileSystem _vfs;

        /// <summary>
        /// Caches
        /// </summary>
        private bool _areFilesCached;

        /// <summary>
        /// Set true by UpdateFolderCache once the mounted subfolders are loaded. It is reset by
        /// expiry, ClearCache and UnmountFolder, so the next access reloads them.
        /// </summary>
        private bool _areFoldersCached;
        /// <summary>
        /// Taken from DateTime.Now at the end of a file load. InvalidateCache treats the file cache
        /// as expired once this time plus CacheDuration minutes lies in the past.
        /// </summary>
        private DateTime _fileCacheTime;
        private DateTime _folderCacheTime;
        /// <summary>
        /// Backing folder whose Files and Folders feed the caches. Null means not mounted, which
        /// IsMounted and IsMountAllowed test.
        /// </summary>
        private IFolder _mountedFolder;
        /// <summary>
        /// The files and folders loaded from the mounted folder; only these are dropped when the
        /// cache expires.
        /// </summary>
        private readonly List<IVirtualFile> _cachedFiles = new List<IVirtualFile>();
        private readonly List<IVirtualFolder> _cachedFolders = new List<IVirtualFolder>();

        /// <summary>
        /// The search mode that was applied on a search.
        /// </summary>
        private enum SearchMode
        {
            /// <summary>
            /// None limits SearchFileInFolder to the given folder's own files, and Recursive also
            /// descends into every child folder.
            /// </summary>
            None = 0,
            Recursive = 1
        }

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Creates a new instance of the <see cref="VirtualFolder"/> class.
        /// </summary>
        public VirtualFolder(IVirtualFileSystem vfs) : this(vfs, VirtualFileSystem.FolderSeparator.ToString(), null, true)
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="VirtualFolder"/> class.
        /// </summary>
        private VirtualFolder(IVirtualFileSystem vfs, string name, IVirtualFolder parentFolder) : this(vfs, name, parentFolder, false)
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="VirtualFolder"/> class.
        /// </summary>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="vfs"/> is null.</para>
        /// <para>-OR-</para>
        /// <para><paramref name="name"/> is null and the <paramref name="isRootFolder"/> is false.</para>
        /// <para>-OR-</para>
        /// <para><paramref name="parentFolder"/> is null and the <paramref name="isRootFolder"/> is false.</para>
        /// </exception>
        /// <exception cref="ArgumentException"><paramref name="name"/> is empty and the <paramref name="isRootFolder"/> is false.</exception>
        private VirtualFolder(IVirtualFileSystem vfs, string name, IVirtualFolder parentFolder, bool isRootFolder)
        {
            if (vfs == null)
            {
                throw new ArgumentNullException("vfs");
            }
            // A root folder skips the name and parent checks, because its Name and FullName are
            // fixed to the separator below.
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

            // FullName is derived from the parent's FullName with CombinePath, which strips a
            // trailing separator. Parent '/' with name 'docs' gives '' + '/docs' = '/docs', and
            // 'img' under it gives '/docs' + '/img' = '/docs/img'.
            if (_parentFolder != null)
            {
                Name = name;
                FullName = VirtualFileSystem.CombinePath(_parentFolder.FullName, name);
            }
            else
            {
                // this is the root folder
                Name = VirtualFileSystem.FolderSeparator.ToString();
                FullName = VirtualFileSystem.FolderSeparator.ToString();
            }
        }

        #endregion Constructors

        #region Events

        /// <summary>
        /// Occurs when removing the VirtualFolder.
        /// </summary>
        public event EventHandler Removing;

        #endregion Events

        #region Properties

        /// <summary>
        /// See <see cref="IVirtualFolder.Files"/>.
        /// </summary>
        public IList<IVirtualFile> Files
        {
            get
            {
                // May expire and reload mounted files first. The returned list is the internal
                // collection itself, so its contents can change on a later access.
                UpdateFileCache();
                return _files;
            }
        }

        /// <summary>
        /// See <see cref="IVirtualFolder.Folders"/>.
        /// </summary>
        public IList<IVirtualFolder> Folders
        {
            get
            {
                // Same lazy refresh for subfolders, after which the internal _folders collection
                // is returned.
                UpdateFolderCache();
                return _folders;
            }
        }

        /// <summary>
        /// See <see cref="IVirtualFolder.IsMountAllowed"/>.
        /// </summary>
        public bool IsMountAllowed
        {
            // Counts the lists directly without refreshing them, so a mount is allowed only into
            // an unmounted folder that holds no entries of any kind.
            get { return _mountedFolder == null && _folders.Count == 0 && _files.Count == 0; }
        }

        /// <summary>
        /// See <see cref="IVirtualFolder.IsMounted"/>.
        /// </summary>
        public bool IsMounted
        {
            get { return _mountedFolder != null; }
        }

        /// <summary>
        /// See <see cref="IVirtualFolder.IsUnmountAllowed"/>.
        /// </summary>
        public bool IsUnmountAllowed => IsMounted;

        /// <summary>
        /// See <see cref="IVirtualFolder.this(String)"/>.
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
                // Only relative names are accepted. Resolution, including '.', '..' and nested
                // 'a/b', is done by GetFolder, which throws VirtualFileSystemException when
                // nothing is found.
                if (VirtualFileSystem.IsAbsolutePath(name))
                {
                    throw new ArgumentException(Resources.NameIsAAbsolutPath);
                }
                return GetFolder(name);
            }
        }

        /// <summary>
        /// See <see cref="IVirtualFolder.MountedFolder"/>.
        /// </summary>
        public IFolder MountedFolder
        {
            get { return _mountedFolder; }
        }

        /// <summary>
        /// See <see cref="IVirtualFolder.ParentFolder"/>.
        /// </summary>
        public IVirtualFolder ParentFolder
        {
            get { return _parentFolder; }
        }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// See <see cref="IVirtualFolder.ClearCache(bool)"/>.
        /// </summary>
        public void ClearCache(bool recursive)
        {
            // Recursion runs first and goes through the Folders property, which loads a mounted
            // folder's subfolders if they are not cached. Each child is therefore cleared before
            // this folder empties its own lists.
            if (recursive)
            {
                foreach (IVirtualFolder folder in Folders)
                {
                    folder.ClearCache(true);
                }
            }
            // Only mounted folders clear anything here. Unlike InvalidateCache, this empties the
            // whole lists, so files and folders created or linked here are dropped too, and the
            // cache time is set to DateTime.MinValue.
            if (IsMounted)
            {
                if (_areFoldersCached)
                {
                    _folders.Clear();
                    _folderDictionary.Clear();
                    _areFoldersCached = false;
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
        /// See <see cref="IVirtualFolder.CreateFile(string)"/>.
        /// </summary>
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

            // Separators are rejected because a file name is a single dictionary key. Files cannot
            // be created through a nested path from this method.
            if (name.Contains(VirtualFileSystem.FolderSeparator.ToString()))
            {
                throw new ArgumentException(Resources.ParameterNameContainsTheFolderSeparator);
            } 
            
            // Loading the mounted files first lets a name that exists only in the mount be caught
            // as a duplicate. Otherwise the new file would later hide the mounted one, since
            // UpdateFileCache skips names already present.
            CheckFileCache();
            if (_fileDictionary.ContainsKey(name))
            {
                throw new VirtualFileSystemException(Resources.TheFile0AlreadyExists, name);
            }
            // Files created here are not added to _cachedFiles, so cache expiry never removes
            // them.
            var virtualFile = new VirtualFile(name, this);
            _fileDictionary.Add(name, virtualFile);
            _files.Add(virtualFile);
            return virtualFile;
        }

        /// <summary>
        /// See <see cref="IVirtualFolder.CreateFolder(string)"/>.
        /// </summary>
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

            // Absolute names are refused. Nested relative names such as 'a/b/c' are allowed and
            // are built one level at a time.
            if (VirtualFileSystem.IsAbsolutePath(name))
            {
                throw new ArgumentException();
            }

            CheckFolderCache();

            var elements = VirtualFileSystem.GetNestedPathAsArray(name);
            // Only the first element has to be new. For 'a/b' where 'a' already exists, the call
            // throws rather than descending into 'a'.
            if (_folderDictionary.ContainsKey(elements[0]))
            {
                throw new VirtualFileSystemException(Resources.TheFolder0AlreadyExists, elements[0]);
            }

            var createdFolder = new VirtualFolder(_vfs, elements[0], this);
            _folderDictionary.Add(elements[0], createdFolder);
            _folders.Add(createdFolder);
            // The rest of the path is created inside the new child by recursion. 'a/b/c' creates
            // 'a' here, then 'b/c' in 'a', then 'c' in 'b', and the outermost new folder 'a' is
            // returned.
            if (elements.Length > 1)
            {
                createdFolder.CreateFolder(BuildRemainingPath(elements));
            }
            return createdFolder;
        }

        /// <summary>
        /// See <see cref="IVirtualFolder.CreateLink(IVirtualFolder)"/>.
        /// </summary>
        public void CreateLink(IVirtualFolder folder)
        {
            if (folder == null)
            {
                throw new ArgumentNullException("folder");
            }
            // ExistsFolder refreshes the folder cache first, so a mounted folder with the same
            // name also blocks the link.
            if (ExistsFolder(folder.Name))
            {
                throw new VirtualFileSystemException(Resources.TheFolder0AlreadyExists, folder.Name);
            }
            // The linked folder is stored under its own Name and keeps its own parent. Subscribing
            // to its Removing event lets folder_Removing drop the link here when the owning folder
            // removes it.
            _folders.Add(folder);
            _folderDictionary.Add(folder.Name, folder);
            folder.Removing += folder_Removing;
        }

        /// <summary>
        /// See <see cref="IVirtualFolder.CreateLink(IVirtualFile)"/>.
        /// </summary>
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
            // As with folders, file_Removing drops the link here whenever the file raises
            // Removing.
            _files.Add(file);
            _fileDictionary.Add(file.Name, file);
            file.Removing += file_Removing;
        }

        /// <summary>
        /// Equality is by state, not identity. Both folders need the same cache flags, the same
        /// mounted and parent instances, an equal file system and base entry, and equal child lists
        /// and dictionaries. Any IVirtualFolder that is not a VirtualFolder is unequal.
        /// </summary>
        public override bool Equals(IVirtualFolder other)
        {
            var otherVFolder = other as VirtualFolder;
            if (ReferenceEquals(otherVFolder, null))
            {
                return false;
            }
            if (ReferenceEquals(otherVFolder, this))
            {
                return true;
            }
            return (_areFilesCached.Equals(otherVFolder._areFilesCached)
                    && _areFoldersCached.Equals(otherVFolder._areFoldersCached)
                    && ReferenceEquals(_mountedFolder, otherVFolder._mountedFolder)
                    && base.Equals(other)
                    && ReferenceEquals(_parentFolder, otherVFolder._parentFolder)
                    && _vfs.Equals(otherVFolder._vfs)
                    && _folders.Equals(otherVFolder._folders)
                    && _files.Equals(otherVFolder._files)
                    && _fileDictionary.Equals(otherVFolder._fileDictionary)
                    && _folderDictionary.Equals(otherVFolder._folderDictionary));
        }

        /// <summary>
        /// Returns a value indicating whether or not a file or folder exists with that name.
        /// </summary>
        /// <param name="name">The name of the file or folder.</param>
        /// <returns>True if a file or a folder exists with the specified name, otherwise False.</returns>
        public bool Exists(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            // Folders are checked before files, and each check refreshes its own cache, so both
            // caches may be loaded from the mount.
            return ExistsFolder(name) || ExistsFile(name);
        }

        /// <summary>
        /// See <see cref="IVirtualFolder.ExistsFile(string)"/>.
        /// </summary>
        public bool ExistsFile(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            CheckFileCache();
            // Because of the refresh, a check made right after expiry sees the mounted folder's
            // current files, not an emptied dictionary.
            return _fileDictionary.ContainsKey(name);
        }

        /// <summary>
        /// See <see cref="IVirtualFolder.ExistsFolder(String)"/>.
        /// </summary>
        public bool ExistsFolder(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            CheckFolderCache();
            return _folderDictionary.ContainsKey(name);
        }

        /// <summary>
        /// See <see cref="IVirtualFolder.GetFile(String)"/>.
        /// </summary>
        /// <exception cref="VirtualFileSystemException">The specified file does not exists.</exception>
        public IVirtualFile GetFile(string name)
        {
            IVirtualFile virtualFile;
            if (TryGetFile(name, out virtualFile))
            {
                return virtualFile;
            }
            // The missing name is carried only in the inner FileNotFoundException.
            throw new VirtualFileSystemException(Resources.FileNotFoundEitherTheFileDoesnTExistOrTheDefaultNamespaceWasNotSetCorrectly, new FileNotFoundException(name));
        }

        /// <summary>
        /// See <see cref="IVirtualFolder.GetFolder(String)"/>.
        /// </summary>
        /// <exception cref="VirtualFileSystemException">The specified folder does not exists.</exception>
        public IVirtualFolder GetFolder(string name)
        {
            IVirtualFolder folder;
            if (TryGetFolder(name, out folder))
            {
                return folder;
            }
            throw new VirtualFileSystemException(Resources.Folder0NotFound, name);
        }

        /// <summary>
        /// See <see cref="IVirtualFolder.MountFolder(IFolder)"/>.
        /// </summary>
        public void MountFolder(IFolder folder)
        {
            if (folder == null)
            {
                throw new ArgumentNullException("folder");
            }
            // Expired caches are dropped first so that stale cached entries do not count against
            // the check below. Local folders and local files both block a mount here.
            InvalidateCache();
            if (!IsMountAllowed)
            {
                throw new VirtualFileSystemException(Resources.MountOfVirtualFolderNotAllowedReason0, Resources.FolderAlreadyMounted);
            }
            // Nothing is read from the mount yet, because the cache flags are false at this point.
            // The next lookup, or the next access to Files or Folders, loads the entries.
            _mountedFolder = folder;
        }

        /// <summary>
        /// See <see cref="IVirtualFolder.RemoveFile(String)"/>.
        /// </summary>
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
            // Refreshing first allows a file loaded from the mount to be removed. It stays listed
            // in _cachedFiles, but InvalidateCache skips it later because _files.Remove then
            // returns false. The mounted file reappears when the file cache is next reloaded.
            CheckFileCache();
            if (!_fileDictionary.ContainsKey(name))
            {
                throw new VirtualFileSystemException(Resources.FileNotFoundEitherTheFileDoesnTExistOrTheDefaultNamespaceWasNotSetCorrectly, new FileNotFoundException(name));
            }
            var file = _fileDictionary[name];
            _files.Remove(file);
            _fileDictionary.Remove(name);
            // Only files owned by this folder raise Removing; linked files are just unlinked.
            if (ReferenceEquals(file.ParentFolder, this))
            {
                file.Remove();
            }
            else
            {
                // Dropping the handler that CreateLink added means a later removal by the file's
                // owner no longer touches this folder.
                file.Removing -= file_Removing;
            }
        }

        /// <summary>
        /// See <see cref="IVirtualFolder.RemoveFolder(String)"/>.
        /// </summary>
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

            // Only VirtualFolder instances owned by this folder are told they are being removed.
            // Linked folders just disappear from this listing.
            var vFolder = folder as VirtualFolder;
            if (vFolder != null && ReferenceEquals(vFolder.ParentFolder, this))
            {
                // Remove raises the child's Removing event, so folders that linked it through
                // CreateLink run folder_Removing and drop it as well.
                vFolder.Remove();
            }
            else
            {
                folder.Removing -= folder_Removing;
            }
        }

        /// <summary>
        /// See <see cref="IVirtualFolder.SearchFile(String)"/>.
        /// </summary>
        public IList<IVirtualFile> SearchFile(string name)
        {
            return SearchFile(name, false);
        }

        /// <summary>
        /// See <see cref="IVirtualFolder.SearchFile(String, Boolean)"/>.
        /// </summary>
        public IList<IVirtualFile> SearchFile(string name, bool searchRecursively)
        {
            // Turns wildcards into an anchored pattern. Dots are escaped first so that the dot
            // produced from '?' is not escaped afterwards: '*.txt' becomes '^.*\.txt$' and 'a?.cs'
            // becomes '^a.\.cs$'. Other characters keep their regular-expression meaning.
            string regExString =
                "^" + name.Replace(".", "\\.").Replace("?", ".").Replace("*", ".*") + "$";

            // Only this overload, with searchRecursively false, limits the search to this folder's
            // own files.
            return SearchFileInFolder(this, regExString, RegexOptions.None, searchRecursively ? SearchMode.Recursive : SearchMode.None);
        }

        /// <summary>
        /// See <see cref="IVirtualFolder.SearchFileByRegularExpression(String)"/>.
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="name"/> is null.</exception>
        /// <exception cref="ArgumentException"><paramref name="name"/> is empty.</exception>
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

            return SearchFileByRegularExpression(name, RegexOptions.None);
        }

        /// <summary>
        /// See <see cref="IVirtualFolder.SearchFileByRegularExpression(String, RegexOptions)"/>.
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="name"/> is null.</exception>
        /// <exception cref="ArgumentException"><paramref name="name"/> is empty.</exception>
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
            // Both regular-expression overloads always search recursively. The pattern is used as
            // given, so it matches anywhere in a name unless it is anchored with ^ and $.
            return SearchFileInFolder(this, name, options, SearchMode.Recursive);
        }

        /// <summary>
        /// See <see cref="IVirtualFolder.TryGetFile(string, out IVirtualFile)"/>.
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
            // Only direct children are found. A name that contains a separator is looked up as a
            // literal key and is not resolved as a path.
            CheckFileCache();
            return _fileDictionary.TryGetValue(name, out file);
        }

        /// <summary>
        /// See <see cref="IVirtualFolder.TryGetFolder(string, out IVirtualFolder)"/>.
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
            // A leading separator is stripped, so '/a' is still resolved from this folder, not
            // from the root.
            if (name.StartsWith(VirtualFileSystem.FolderSeparator.ToString()))
            {
                name = name.Substring(1);
            }
            CheckFolderCache();
            var nameElements = VirtualFileSystem.GetNestedPathAsArray(name);
            // '.' stays in this folder. './a/b' continues with 'a/b' here, and '.' alone returns
            // this folder.
            if (nameElements[0] == VirtualFileSystem.DirectoryHoldString)
            {
                var remainingPath = BuildRemainingPath(nameElements);
                if (string.IsNullOrEmpty(remainingPath))
                {
                    folder = this;
                    return true;
                }

                return TryGetFolder(remainingPath, out folder);
            }
            // '..' moves to the parent. '../x' asks the parent for 'x', and '..' alone returns the
            // parent. At the root, where the parent is null, the lookup fails.
            if (nameElements[0] == VirtualFileSystem.DirectoryGoUpString)
            {
                if (ParentFolder == null)
                {
                    folder = null;
                    return false;
                }
                var remainingPath = BuildRemainingPath(nameElements);
                if (string.IsNullOrEmpty(remainingPath))
                {
                    folder = ParentFolder;
                    return true;
                }

                return ParentFolder.TryGetFolder(remainingPath, out folder);
            }

            if (!_folderDictionary.ContainsKey(nameElements[0]))
            {
                folder = null;
                return false;
            }

            if (nameElements.Length == 1)
            {
                folder = _folderDictionary[nameElements[0]];
                return true;
            }
            string path = BuildRemainingPath(nameElements);
            // A trailing separator leaves an empty remainder. 'a/' splits into ['a',''], so the
            // lookup returns false even when 'a' exists.
            if (string.IsNullOrEmpty(path))
            {
                folder = null;
                return false;
            }
            // The child resolves the remaining elements, loading its own mounted subfolders on
            // demand.
            return _folderDictionary[nameElements[0]].TryGetFolder(path, out folder);
        }

        /// <summary>
        /// See <see cref="IVirtualFolder.UnmountFolder()"/>.
        /// </summary>
        public void UnmountFolder()
        {
            // Every entry is dropped, including those created or linked here, and the flags are
            // reset. After this, IsMountAllowed is true and a new mount starts empty.
            _mountedFolder = null;
            _areFoldersCached = false;
            _areFilesCached = false;
            _folderDictionary.Clear();
            _folders.Clear();
            _fileDictionary.Clear();
            _files.Clear();
        }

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
            // Orders by Name alone, using culture-sensitive string.Compare. Folders that are
            // unequal under Equals can therefore compare as 0.
            return string.Compare(folder1.Name, folder2.Name);
        }

        public static bool operator ==(VirtualFolder folder1, VirtualFolder folder2)
        {
            // The same instance, or both operands null, counts as equal. The object casts below
            // keep this operator from calling itself.
            if (ReferenceEquals(folder1, folder2))
            {
                return true;
            }
            // Ensure left operand is not null, because the right one can be.
            if ((object)folder1 == null && (object)folder2 != null)
            {
                return false;
            }
            // A non-null left operand reaches Equals, which returns false for a null right
            // operand.
            return folder1.Equals(folder2);
        }

        public static bool operator !=(VirtualFolder folder1, VirtualFolder folder2)
        {
            return !(folder1 == folder2);
        }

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

        public static bool operator >(VirtualFolder folder1, VirtualFolder folder2)
        {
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

        public override string ToString()
        {
            return Name;
        }

        private static string BuildRemainingPath(string[] pathElements)
        {
            // Element 0 is dropped. ["a","b","c"] gives "b/c", and ["a",""] or ["a"] gives "".
            if (pathElements.Length < 2)
            {
                return string.Empty;
            }
            var builtPath = new StringBuilder(pathElements[1]);
            for (int i = 2; i < pathElements.Length; i++)
            {
                builtPath.Append(VirtualFileSystem.FolderSeparator);
                builtPath.Append(pathElements[i]);
            }
            return builtPath.ToString();
        }

        /// <summary>
        /// Searches the file in folder.
        /// </summary>
        /// <param name="folder">The folder.</param>
        /// <param name="name">The name.</param>
        /// <param name="options">The options.</param>
        /// <param name="searchMode">The search mode.</param>
        /// <returns>EquatableCollection&lt;IVirtualFile&gt;.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="folder"/> is null. -or- <paramref name="name"/> is null.</exception>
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

            var matchedFiles = new EquatableCollection<IVirtualFile>();
            // Results from child folders are collected before this folder's own files, so in the
            // returned list matches from deeper folders come ahead of shallower ones.
            if (searchMode == SearchMode.Recursive)
            {
                // Reading the Folders property means a search over a mounted tree loads the
                // subfolders of every level it visits.
                foreach (var childFolder in folder.Folders)
                {
                    foreach (var file in SearchFileInFolder(childFolder, name, options, SearchMode.Recursive))
                    {
                        matchedFiles.Add(file);
                    }
                }
            }

            // A new compiled Regex is built for each folder visited. An invalid pattern makes the
            // Regex constructor throw ArgumentException.
            var regExp = new Regex(name, options | RegexOptions.Compiled);
            // Reading the Files property loads mounted files as well. Only bare file names are
            // matched, never full paths.
            foreach (var file in folder.Files)
            {
                if (regExp.IsMatch(file.Name))
                {
                    matchedFiles.Add(file);
                }
            }
            return matchedFiles;
        }

        /// <summary>
        /// Determines whether the specified object is equal to this folder.
        /// </summary>
        /// <param name="obj"></param>
        public override bool Equals(object obj)
        {
            // The as-cast turns any object that is not an IVirtualFolder into null, which
            // Equals(IVirtualFolder) rejects.
            return Equals(obj as IVirtualFolder);
        }

        /// <summary>
        /// Serves as a hash function for a particular type. <see cref="System.Object.GetHashCode"/> is suitable for
        /// use in hashing algorithms and data structures like a hash table.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="System.Object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Raises the Removing event.
        /// </summary>
        protected void OnRemoving()
        {
            if (Removing != null)
            {
                // Handlers receive this folder as sender and null event arguments. folder_Removing
                // relies only on the sender.
                Removing(this, null);
            }
        }

        #endregion Public Methods

        #region Private Methods

        private void file_Removing(object sender, EventArgs e)
        {
            // The sender identifies the entry to drop. A sender that is not an IVirtualFile is
            // ignored.
            var file = sender as IVirtualFile;
            if (file == null)
            {
                return;
            }
            _files.Remove(file);
            _fileDictionary.Remove(file.Name);
        }

        private void folder_Removing(object sender, EventArgs e)
        {
            // A sender that is not an IVirtualFolder is ignored. Otherwise the folder is removed
            // from the list by instance and from the dictionary by its Name.
            var folder = sender as IVirtualFolder;
            if (folder == null)
            {
                return;
            }
            _folders.Remove(folder);
            _folderDictionary.Remove(folder.Name);
        }

        /// <summary>
        /// Clears the cache according tot he current cache duration.
        /// </summary>
        private void InvalidateCache()
        {
            // Each cache expires once it is older than CacheDuration minutes. Only the flags and
            // the entries loaded from the mount are reset, and the cache times are left as they
            // were; files and folders created or linked here are kept.
            if (_areFilesCached
                && _fileCacheTime.AddMinutes(_vfs.CacheDuration) < DateTime.Now)
            {
                // With CacheDuration 5, a cache loaded at minute 0 is kept through minute 5 and
                // dropped on the first check after that. With 0, it expires as soon as
                // DateTime.Now has moved past the load time.
                _areFilesCached = false;
                foreach (IVirtualFile file in _cachedFiles)
                {
                    // Only entries still present lose their dictionary key. If a loaded file was
                    // removed and a new one was created under the same name, _files.Remove returns
                    // false and the new file's key survives.
                    if (_files.Remove(file))
                    {
                        _fileDictionary.Remove(file.Name);
                    }
                }
            }
            if (_areFoldersCached
                && _folderCacheTime.AddMinutes(_vfs.CacheDuration) < DateTime.Now)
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

        /// <summary>
        /// Raises the <see cref="Removing"/> event.
        /// </summary>
        private void Remove()
        {
            // Called only by the parent's RemoveFolder, for folders that it owns.
            OnRemoving();
        }

        /// <summary>
        /// Checks the file cache duration.
        /// </summary>
        private void CheckFileCache()
        {
            // Expiry is checked before the flag, so an expired cache is reloaded within the same
            // call. Unmounted folders load nothing.
            InvalidateCache();
            if (IsMounted && !_areFilesCached)
            {
                UpdateFileCache();
            }
        }

        /// <summary>
        /// Checks the folder cache duration.
        /// </summary>
        private void CheckFolderCache()
        {
            InvalidateCache();
            if (IsMounted && !_areFoldersCached)
            {
                UpdateFolderCache();
            }
        }

        /// <summary>
        /// Updates the file cache.
        /// </summary>
        private void UpdateFileCache()
        {
            InvalidateCache();
            if (IsMounted && !_areFilesCached)
            {
                // Rebuilt on each load, so this list names only the entries added in this pass,
                // which are the ones the next expiry will remove.
                _cachedFiles.Clear();
                foreach (IFile file in _mountedFolder.Files)
                {
                    // A file created or linked here wins over a mounted file with the same name.
                    // That mounted file is skipped and never wrapped.
                    if (!_fileDictionary.ContainsKey(file.Name))
                    {
                        var virtualFile = new VirtualFile(file.Name, this);
                        _files.Add(virtualFile);
                        _fileDictionary.Add(virtualFile.Name, virtualFile);
                        _cachedFiles.Add(virtualFile);
                        // Each wrapper is bound to the mounted file it represents after it has
                        // been registered in both collections.
                        virtualFile.MountFile(file);
                    }
                }
                _areFilesCached = true;
                // The timestamp is taken after loading, so the CacheDuration window starts when
                // the load ends.
                _fileCacheTime = DateTime.Now;
            }
        }

        /// <summary>
        /// Updates the folder cache.
        /// </summary>
        private void UpdateFolderCache()
        {
            InvalidateCache();
            if (IsMounted && !_areFoldersCached)
            {
                _cachedFolders.Clear();
                foreach (IFolder folder in _mountedFolder.Folders)
                {
                    if (!_folderDictionary.ContainsKey(folder.Name))
                    {
                        // Each mounted subfolder gets its own VirtualFolder with this folder as
                        // parent and is mounted in turn. Deeper levels are loaded only when they
                        // are first accessed.
                        var virtualFolder = new VirtualFolder(_vfs, folder.Name, this);
                        _folders.Add(virtualFolder);
                        _folderDictionary.Add(virtualFolder.Name, virtualFolder);
                        _cachedFolders.Add(virtualFolder);
                        virtualFolder.MountFolder(folder);
                    }
                }
                _areFoldersCached = true;
                _folderCacheTime = DateTime.Now;
            }
        }

        #endregion Private Methods
    }
}
