using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using Valvavel.Core.v4.Properties;

namespace Valvavel.Core.Common.VirtualFileSystem
{
    /// <summary>
    /// Default implementation of the IVirtualFileSystem interface.
    /// </summary>
    public sealed class VirtualFileSystem : IVirtualFileSystem
    {
        #region Fields

        /// <summary>
        /// Root of the tree; created once in the constructor and never replaced, so every path
        /// lookup resolves against this same folder.
        /// </summary>
        private readonly IVirtualFolder _rootFolder;
        private readonly EquatableCollection<IVirtualFolder> _searchPath = new EquatableCollection<IVirtualFolder>();
        /// <summary>
        /// Read by each folder as minutes when deciding whether its cached listing has expired.
        /// With the default of zero a listing expires as soon as the clock moves past the time it
        /// was cached.
        /// </summary>
        private int _cacheDuration = 0;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Creates a new instance of the <see cref="VirtualFileSystem"/> class.
        /// </summary>
        public VirtualFileSystem()
        {
            // The root folder keeps a reference back to this instance so it can read CacheDuration
            // when checking its cache.
            _rootFolder = new VirtualFolder(this);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// See <see cref="IVirtualFileSystem.CacheDuration"/>.
        /// </summary>
        public int CacheDuration
        {
            get { return _cacheDuration; }
            set { _cacheDuration = value; }
        }

        /// <summary>
        /// Get the RootFolder of the VirtualFileSystem.
        /// </summary>
        public IVirtualFolder RootFolder
        {
            get { return _rootFolder; }
        }

        /// <summary>
        /// See <see cref="IVirtualFileSystem.SearchPath"/>.
        /// </summary>
        public IList<IVirtualFolder> SearchPath
        {
            // The live list is returned, so callers can change it directly and bypass the null
            // checks in AddSearchPath.
            get { return _searchPath; }
        }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// See <see cref="IVirtualFileSystem.AddSearchPath(IVirtualFolder)"/>.
        /// </summary>
        public void AddSearchPath(IVirtualFolder virtualFolder)
        {
            if (virtualFolder == null)
            {
                throw new ArgumentNullException("virtualFolder");
            }
            SearchPath.Add(virtualFolder);
        }

        /// <summary>
        /// See <see cref="IVirtualFileSystem.AddSearchPath(Int32, IVirtualFolder)"/>.
        /// </summary>
        public void AddSearchPath(int pos, IVirtualFolder virtualFolder)
        {
            if (virtualFolder == null)
            {
                throw new ArgumentNullException("virtualFolder");
            }
            if (pos < 0)
            {
                throw new ArgumentOutOfRangeException("pos", Resources.ParameterPosMustBeGreaterThanOrEqualTo0);
            }
            // A position past the end appends rather than throwing. With three entries, pos 7 puts
            // the folder at index 3.
            if (pos > SearchPath.Count)
            {
                SearchPath.Add(virtualFolder);
            }
            else
            {
                SearchPath.Insert(pos, virtualFolder);
            }
        }

        /// <summary>
        /// See <see cref="IVirtualFileSystem.ClearSearchPath"/>.
        /// </summary>
        public void ClearSearchPath()
        {
            SearchPath.Clear();
        }

        /// <summary>
        /// Determines if the specified file actually exists in the virtual file system or not.
        /// </summary>
        /// <param name="name">The path to the requested file.</param>
        /// <returns>True, if the file exists; otherwise false.</returns>
        public bool ExistsFile(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            IVirtualFile file;
            // Goes through the search-path fallback as well, so a name that only resolves through
            // the search path still counts as existing.
            return TryGetFile(name, out file);
        }

        /// <summary>
        /// Determines if the specified folder actually exists in the virtual file system or not.
        /// </summary>
        /// <param name="name">The path to the requested folder.</param>
        /// <returns>True, if the folder exists; otherwise false.</returns>
        public bool ExistsFolder(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            IVirtualFolder folder;
            return TryGetFolder(name, out folder);
        }

        /// <summary>
        /// See <see cref="IVirtualFileSystem.GetFile(String)"/>.
        /// </summary>
        public IVirtualFile GetFile(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            if (name.Length == 0)
            {
                throw new ArgumentException(Resources.ParameterNameMustNotBeEmpty);
            }
            IVirtualFile virtualFile;
            if (TryGetFile(name, out virtualFile))
            {
                return virtualFile;
            }
            // The missing name is carried in the inner FileNotFoundException, not in the message.
            throw new VirtualFileSystemException(Resources.FileNotFoundEitherTheFileDoesnTExistOrTheDefaultNamespaceWasNotSetCorrectly, new FileNotFoundException(name));
        }

        /// <summary>
        /// See <see cref="IVirtualFileSystem.GetFolder(String)"/>.
        /// </summary>
        public IVirtualFolder GetFolder(string name)
        {
            // Null or empty names throw from TryGetFolder instead of returning false.
            IVirtualFolder vFolder;
            if (TryGetFolder(name, out vFolder))
            {
                return vFolder;
            }
            throw new VirtualFileSystemException(Resources.Folder0NotFound, name);
        }

        /// <summary>
        /// Changes the search path position for the specified virtual folder.
        /// </summary>
        /// <param name="pos">The zero-based index for the search path.</param>
        /// <param name="vFolder">The <see cref="IVirtualFolder"/> used for this search path.</param>
        /// <exception cref="ArgumentNullException"><paramref name="vFolder"/> is null.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="pos"/> is less than zero.</exception>
        public void MoveSearchPath(int pos, IVirtualFolder vFolder)
        {
            if (vFolder == null)
            {
                throw new ArgumentNullException("vFolder");
            }
            if (pos < 0)
            {
                throw new ArgumentOutOfRangeException("pos", Resources.ParameterPosMustBeGreaterThanOrEqualTo0);
            }
            // Removing first means the position refers to the list without the folder. Moving from
            // index 0 to 2 in [A,B,C] gives [B,C,A]. If the folder was not in the list, it is
            // simply inserted.
            RemoveSearchPath(vFolder);
            AddSearchPath(pos, vFolder);
        }

        /// <summary>
        /// Removes the first occurrence of the specified <see cref="VirtualFolder"/> from the search path.
        /// </summary>
        /// <param name="vFolder">The <see cref="VirtualFolder"/> to remove from the search path.</param>
        /// <exception cref="ArgumentNullException"><paramref name="vFolder"/> is null.</exception>
        public void RemoveSearchPath(IVirtualFolder vFolder)
        {
            if (vFolder == null)
            {
                throw new ArgumentNullException("vFolder");
            }
            SearchPath.Remove(vFolder);
        }

        /// <summary>
        /// Converts a "logical" path to its canonical, absolute representation.
        /// All alias path elements (dots) are executed correctly and eliminated.
        /// The canonical form has no trailing separator character.
        /// </summary>
        /// <param name="path">A particular path.</param>
        /// <returns>A reduced canonical form of the passed path.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="path"/> is null.</exception>
        public static string CanonicalizePath(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }
            // This has to be decided before splitting, because empty elements are dropped and the
            // leading separator would be lost.
            bool isAbsolutePath = IsAbsolutePath(path);
            // A path made only of separators, "." or ".." leaves the stack empty, and
            // BuildFinalPath then gives the root or an empty relative path.
            Stack<string> pathStack = new Stack<string>();
            BuildStack(pathStack, path, FolderSeparator);
            return BuildFinalPath(pathStack, isAbsolutePath);
        }

        /// <summary>
        /// Combines two path strings into a "logical" path.
        /// Thereby the parameter can contain one or more <see cref="VirtualFileSystem.FolderSeparator"/> at the start or end.
        /// </summary>
        /// <param name="path1">The first part of the path.</param>
        /// <param name="path2">The second part of the path.</param>
        /// <param name="paths">An additional number of path strings that will be concatenated.</param>
        /// <returns>A combined path string.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="path1"/>, <paramref name="path2"/> or <paramref name="paths"/> is null.</exception>
        public static string CombinePath(string path1, string path2, params string[] paths)
        {
            if (path1 == null)
            {
                throw new ArgumentNullException("path1");
            }
            if (path2 == null)
            {
                throw new ArgumentNullException("path2");
            }
            if (paths == null)
            {
                throw new ArgumentNullException("paths");
            }
            // path1 and path2 each get one leading separator and lose one trailing one. For
            // example "a/" and "b" become "/a/b". A doubled trailing separator keeps one of them.
            var combinedPath = new StringBuilder(string.Empty);
            string buildPath = NormalizePath(path1) + NormalizePath(path2);
            if (string.IsNullOrEmpty(buildPath))
            {
                // Two empty inputs give the root "/" instead of an empty string.
                buildPath = FolderSeparator.ToString();
            }
            combinedPath.Append(buildPath);
            foreach (string path in paths)
            {
                combinedPath.Append(NormalizePath(path));
            }
            return combinedPath.ToString();
        }

        /// <summary>
        /// Splits up a full "logical" path into its elements.
        /// </summary>
        /// <param name="path">A "logical" path.</param>
        /// <returns>An array of single path elements in the order of reference.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="path"/> is null.</exception>
        /// <exception cref="ArgumentException"><paramref name="path"/> is empty.</exception>
        public static string[] GetNestedPathAsArray(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }
            if (path.Length == 0)
            {
                throw new ArgumentException(Resources.ParameterPathMustNotBeEmpty, "path");
            }
            // Empty elements are kept, so "a//b" yields three elements and "/a" yields a leading
            // empty one.
            return path.Split(FolderSeparator);
        }

        /// <summary>
        /// "Logical" paths that begin with the alias path element are considered absolute.
        /// </summary>
        /// <param name="path">A "logical" path.</param>
        /// <returns>True, if the first character is an alias path element; otherwise false.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="path"/> is null.</exception>
        public static bool IsAbsolutePath(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }
            return path.StartsWith(FolderSeparator.ToString());
        }

        /// <summary>
        /// "Logical" paths which contain the separator char at a non-trailing location
        /// are considered nested "logical" paths.
        /// </summary>
        /// <param name="path">A "logical" path.</param>
        /// <returns>True, if the separator char appears at least at one inner character; otherwise false.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="path"/> is null.</exception>
        public static bool IsNestedPath(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }
            int separatorIndex = path.IndexOf(FolderSeparator);
            // Only the first separator is checked, so "a/" is not nested but "/a" is.
            return separatorIndex >= 0 && separatorIndex < path.Length - 1;
        }

        /// <summary>
        /// "Logical" paths which do not beginn with the separator char
        /// are considered relative paths.
        /// </summary>
        /// <param name="path">A "logical" path.</param>
        /// <returns>True, if the first character is not an separator character; otherwise false.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="path"/> is null.</exception>
        public static bool IsRelativePath(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }
            return !path.StartsWith(FolderSeparator.ToString());
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Builds the final path.
        /// </summary>
        /// <param name="pathStack">The path stack.</param>
        /// <param name="isAbsolutePath">if set to <c>true</c> [is absolute path].</param>
        /// <returns>System.String.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="pathStack"/> is null.</exception>
        private static string BuildFinalPath(Stack<string> pathStack, bool isAbsolutePath)
        {
            if (pathStack == null)
            {
                throw new ArgumentNullException("pathStack");
            }
            if (pathStack.Count == 0)
            {
                return isAbsolutePath ? FolderSeparator.ToString() : string.Empty;
            }
            try
            {
                var canonicalPath = string.Empty;
                while (pathStack.Count > 0)
                {
                    // The stack pops in reverse order, so prepending rebuilds the original order.
                    // Pushing a then b gives "a/b/" before the trailing separator is cut.
                    canonicalPath = pathStack.Pop() + FolderSeparator + canonicalPath;
                }
                if (isAbsolutePath)
                {
                    canonicalPath = FolderSeparator + canonicalPath;
                }
                if (canonicalPath.EndsWith(FolderSeparator.ToString()))
                {
                    canonicalPath = canonicalPath.Substring(0, canonicalPath.Length - 1);
                }
                return canonicalPath;
            }
            catch (InvalidOperationException ex)
            {
                throw new ArgumentException(Resources.TheParameterPathStackIsWrong, ex);
            }
        }

        /// <summary>
        /// Builds the stack.
        /// </summary>
        /// <param name="pathStack">The path stack.</param>
        /// <param name="path">The path.</param>
        /// <param name="separator">The separator.</param>
        /// <exception cref="ArgumentNullException"><paramref name="pathStack"/> -or- <paramref name="path"/> is null.</exception>
        private static void BuildStack(Stack<string> pathStack, string path, char separator)
        {
            if (pathStack == null)
            {
                throw new ArgumentNullException("pathStack");
            }
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }
            string[] elements = path.Split(separator);
            foreach (string element in elements)
            {
                // Empty elements from doubled or leading separators are skipped, along with ".".
                if (string.IsNullOrEmpty(element) || element == DirectoryHoldString)
                {
                    continue;
                }
                if (element == DirectoryGoUpString)
                {
                    // A ".." above the top is ignored, so "/../a" canonicalizes to "/a" instead of
                    // failing.
                    if (pathStack.Count != 0)
                    {
                        pathStack.Pop();
                    }
                    continue;
                }
                pathStack.Push(element);
            }
        }

        /// <summary>
        /// Searches the file in loaded assemblies.
        /// </summary>
        /// <param name="reference">The reference.</param>
        /// <param name="parentFolder">The parent folder.</param>
        /// <returns>IVirtualFile.</returns>
        /// <exception cref="VirtualFileSystemException">Error</exception>
        public static IVirtualFile SearchFileInLoadedAssemblies(string reference, IVirtualFolder parentFolder)
        {
            string fileName = reference;
            string folderName = string.Empty;
            // Only the last separator splits folder from file, so "x/y/f.txt" looks for "f.txt" in
            // "x/y" inside each assembly folder.
            int pos = reference.LastIndexOf(FolderSeparator);
            if (pos != -1)
            {
                folderName = reference.Substring(0, pos);
                fileName = reference.Substring(pos + 1);
            }

            // The first assembly folder that holds the file wins, in the order the AppDomain
            // reports assemblies.
            foreach (IVirtualFolder assemblyFolder in LoadedAssemblies(parentFolder))
            {
                IVirtualFolder targetFolder = assemblyFolder;
                if (!string.IsNullOrEmpty(folderName))
                {
                    // TryGetFolder throws on an empty name, and that case is excluded by the check
                    // above.
                    if (!assemblyFolder.TryGetFolder(folderName, out targetFolder))
                    {
                        continue;
                    }
                }
                IVirtualFile virtFile;
                if (targetFolder.TryGetFile(fileName, out virtFile))
                {
                    return virtFile;
                }
            }

            throw new VirtualFileSystemException(Resources.FileNotFoundEitherTheFileDoesnTExistOrTheDefaultNamespaceWasNotSetCorrectly, new FileNotFoundException(reference));
        }

        /// <summary>
        /// Loadeds the assemblies.
        /// </summary>
        /// <param name="parentFolder">The parent folder.</param>
        /// <returns>IEnumerable&lt;IVirtualFolder&gt;.</returns>
        private static IEnumerable<IVirtualFolder> LoadedAssemblies(IVirtualFolder parentFolder)
        {
            // This lazily mounts a folder for every loaded assembly the first time it is
            // enumerated. The folder is named by the assembly's full name and placed under
            // parentFolder.
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly assembly in assemblies)
            {
                // Ignore dynamic assemblies
                if (assembly.ManifestModule is ModuleBuilder)
                {
                    continue;
                }
                // Try to find assembly folder in root folder.
                IVirtualFolder assemblyFolder;
                if (!parentFolder.TryGetFolder(assembly.FullName, out assemblyFolder))
                {
                    // If there is no assembly folder, create one and mount the assembly.
                    assemblyFolder = parentFolder.CreateFolder(assembly.FullName);
                    assemblyFolder.MountFolder(new AssemblyFolder(assembly));
                }
                if (assemblyFolder != null)
                {
                    yield return assemblyFolder;
                }
            }
        }

        /// <summary>
        /// Tries to get the file with the specified path, falling back to the search path.
        /// </summary>
        /// <param name="name">The path to the requested file.</param>
        /// <param name="file">The found file; otherwise null.</param>
        /// <returns>True, if the file was found; otherwise false.</returns>
        /// <see cref="IVirtualFolder.TryGetFile(string, out IVirtualFile)" />
        public bool TryGetFile(string name, out IVirtualFile file)
        {
            // A name with no separator is looked up only in the root's own files. Otherwise the
            // folder part is resolved from the root first.
            int pos = name.LastIndexOf(FolderSeparator);
            if (pos == -1)
            {
                if (_rootFolder.TryGetFile(name, out file))
                {
                    return true;
                }
            }
            else
            {
                // For "/f.txt" the folder part is empty and the file is looked up in the root.
                string folderName = name.Substring(0, pos);
                string fileName = name.Substring(pos + 1);

                IVirtualFolder folder = _rootFolder;
                if (folderName.Length == 0 || TryGetFolder(folderName, out folder))
                {
                    if (folder.TryGetFile(fileName, out file))
                    {
                        return true;
                    }
                }
            }
            // The search path is tried with the full name as given, after the direct lookup fails,
            // in list order.
            foreach (IVirtualFolder vFolder in _searchPath)
            {
                if (vFolder.TryGetFile(name, out file))
                {
                    return true;
                }
            }
            file = null;
            return false;
        }

        /// <see cref="IVirtualFolder.TryGetFolder(string, out IVirtualFolder)"/>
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
            // Only one leading separator is stripped, because the root folder resolves names
            // relative to itself.
            if (name.StartsWith(FolderSeparator.ToString()))
            {
                name = name.Substring(1);
            }
            return RootFolder.TryGetFolder(name, out folder);
        }

        #endregion Private Methods

        /// <summary>
        /// Prefixes a non-empty relative path with the separator character
        /// and removes one trailing separator character.
        /// </summary>
        /// <param name="path">A particular path.</param>
        /// <returns>The normalized path.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="path"/> is null.</exception>
        private static string NormalizePath(string path)
        {
            if (!IsAbsolutePath(path) && path.Length > 0)
            {
                path = FolderSeparator + path;
            }
            if (path.EndsWith(FolderSeparator.ToString()))
            {
                path = path.Substring(0, path.Length - 1);
            }
            return path;
        }

        /// <summary>
        /// Gets the folder separator char.
        /// </summary>
        /// <value>The folder separator.</value>
        public static char FolderSeparator => '/';

        /// <summary>
        /// A "logical" path elements which consist of two point tell the VirtualFileSystem
        /// to get the underlying IVirtualFolder.
        /// </summary>
        public static string DirectoryGoUpString => "..";

        /// <summary>
        /// A "logical" path elements which consist of one point tell the VirtualFileSystem
        /// to get the current IVirtualFolder.
        /// </summary>
        public static string DirectoryHoldString => ".";
    }
}
