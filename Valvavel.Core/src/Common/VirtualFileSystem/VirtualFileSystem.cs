using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection.Emit;
using System.IO;

namespace Valvavel.Core.Common.VirtualFileSystem
{
	/// <summary>
	/// 	Represents a virtual file system which held files in a virtual folder structure
	/// </summary>
	public sealed class VirtualFileSystem : IVirtualFileSystem
	{

		#region Private Fields ========================================================================================

		private static readonly VALVAVEL.Core.Diagnostics.LoggingV4.Logger _log = VALVAVEL.Core.Diagnostics.LoggingV4.LogManager.GetCurrentClassLogger();

		/// <summary>
		/// 	Represents the root folder of the virtual file system
		/// </summary>
		private readonly IVirtualFolder _rootFolder;
		/// <summary>
		/// Stored and returned as is; nothing shown here reads it.
		/// </summary>
		private int _cacheDuration;
		private readonly EquatableCollection<IVirtualFolder> _searchPath = new EquatableCollection<IVirtualFolder>();

		#endregion

		#region Properties ============================================================================================

		/// <summary>
		/// 	Specifies how a directory go up is expressed.
		/// </summary>
		public static string DirectoryGoUpString
		{
			get { return ".."; }
		}
		/// <summary>
		/// 	Specifies how a hold on a directory is expressed.
		/// </summary>
		public static string DirectoryHoldString
		{
			get { return "."; }
		}
		/// <summary>
		/// 	Specifies the folder separator char.
		/// </summary>
		public static char FolderSeparator
		{
			get { return '/'; }
		}

		public int CacheDuration
		{
			get { return _cacheDuration; }
			set { _cacheDuration = value; }
		}

		public IVirtualFolder RootFolder
		{
			get { return _rootFolder; }
		}

		public IList<IVirtualFolder> SearchPath
		{
			get { return _searchPath; }
		}

		#endregion

		#region Constructors and Destructor ===========================================================================

		/// <summary>
		/// 	Initializes a new instance of the <code>VirtualFileSystem</code> class
		/// </summary>
		public VirtualFileSystem()
		{
			// The root folder is built around this file system; all lookups without a search path
			// start here.
			_rootFolder = new VirtualFolder(this);
		}

		#endregion

		#region Implementation of IVirtualFileSystem ==================================================================

		/// <summary>
		/// 	Adds the specified folder at the end of the current search path.
		/// </summary>
		/// <param name="virtualFolder">the folder to add</param>
		/// <exception cref="ArgumentNullException">
		/// 	If parameter <paramref name="virtualFolder"/> contains <em>null</em>
		/// </exception>
		public void AddSearchPath(IVirtualFolder virtualFolder)
		{
			if (virtualFolder == null)
				throw new ArgumentNullException("virtualFolder");

			SearchPath.Add(virtualFolder);
		}

		/// <summary>
		/// 	Adds the specified folder at the specified search pos
		/// </summary>
		/// <param name="pos">position in the search path</param>
		/// <param name="virtualFolder">the folder to add</param>
		/// <exception cref="ArgumentNullException">
		/// 	If parameter <paramref name="virtualFolder"/> contains <em>null</em>
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">if pos is smaller than 0</exception>
		public void AddSearchPath(int pos, IVirtualFolder virtualFolder)
		{
			if (virtualFolder == null)
				throw new ArgumentNullException("virtualFolder");
			if (pos < 0)
				throw new ArgumentOutOfRangeException("pos", Properties.Resources.ParameterPosMustBeGreaterThanOrEqualTo0);

			// A position beyond the end appends instead of throwing, so any non-negative pos is
			// accepted.
			if (pos > SearchPath.Count)
				SearchPath.Add(virtualFolder);
			else
				SearchPath.Insert(pos, virtualFolder);
		}

		/// <summary>
		/// 	Clears the current search path.
		/// </summary>
		public void ClearSearchPath()
		{
			SearchPath.Clear();
		}

		public bool ExistsFile(string name)
		{
			if (string.IsNullOrEmpty(name))
				return false;

			IVirtualFile dummy;
			return TryGetFile(name, out dummy);
		}

		public bool ExistsFolder(string name)
		{
			if (string.IsNullOrEmpty(name))
				return false;

			IVirtualFolder dummy;
			return TryGetFolder(name, out dummy);
		}

		public IVirtualFile GetFile(string name)
		{
			if (name == null)
				throw new ArgumentNullException("name");

			if (name.Length == 0)
				throw new ArgumentException(Properties.Resources.ParameterNameMustNotBeEmpty);

			IVirtualFile file;
			if (TryGetFile(name, out file))
				return file;
			
			// The log entry is written before throwing so a missing file is recorded even if a
			// caller swallows the exception.
			_log.Error("File '{0}' not found in VirtualFileSystem", name);
			throw new VirtualFileSystemException(
				Properties.Resources.FileNotFoundEitherTheFileDoesnTExistOrTheDefaultNamespaceWasNotSetCorrectly,
				new FileNotFoundException(name));
		}

		public IVirtualFolder GetFolder(string name)
		{
			IVirtualFolder folder;
			if (TryGetFolder(name, out folder))
				return folder;

			throw new VirtualFileSystemException(Properties.Resources.Folder0NotFound, name);
		}

		/// <summary>
		/// 	Moves the specified folder at the specified search pos
		/// </summary>
		/// <param name="pos">position in the search path</param>
		/// <param name="vFolder">the folder to move</param>
		/// <exception cref="ArgumentNullException">
		/// 	If parameter <paramref name="vFolder"/> contains <em>null</em>
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">if pos is smaller than 0</exception>
		/// <remarks>
		/// 	If <paramref name="pos"/> is greater than the size of the seach path this method will move the folder
		/// 	at the end of the search path. If the folder not exists in the seach path this method will add the folder
		/// 	to the seach path.
		/// </remarks>
		public void MoveSearchPath(int pos, IVirtualFolder vFolder)
		{
			if (vFolder == null)
				throw new ArgumentNullException("vFolder");
			if (pos < 0)
				throw new ArgumentOutOfRangeException("pos", Properties.Resources.ParameterPosMustBeGreaterThanOrEqualTo0);

			// Removing first keeps a folder from appearing twice; if it was not in the list the
			// call simply adds it.
			RemoveSearchPath(vFolder);
			AddSearchPath(pos, vFolder);
		}

		/// <summary>
		/// 	Removes the specified folder.
		/// </summary>
		/// <param name="vFolder">the folder to remove</param>
		/// <exception cref="ArgumentNullException">
		/// 	If parameter <paramref name="vFolder"/> contains <em>null</em>
		/// </exception>
		/// <remarks>
		/// 	If the folder not exists in the seach path this method does nothing.
		/// </remarks>
		public void RemoveSearchPath(IVirtualFolder vFolder)
		{
			if (vFolder == null)
				throw new ArgumentNullException("vFolder");

			SearchPath.Remove(vFolder);
		}

		#endregion

		#region Static =================================================================================================

		public static string CanonicalizePath(string path)
		{
			if (path == null)
				throw new ArgumentNullException("path");

			// check if the path is absolute
			bool isAbsolutePath = IsAbsolutePath(path);

			var pathStack = new Stack<string>();
			BuildStack(pathStack, path, FolderSeparator);

			// For example "/a/./b/../c/" yields "/a/c" and "x/../y" yields "y"; ".." at the top is
			// dropped, not kept.
			return BuildFinalPath(pathStack, isAbsolutePath);
		}

		public static string CombinePath(string path1, string path2, params string[] paths)
		{
			if (path1 == null)
				throw new ArgumentNullException("path1");
			if (path2 == null)
				throw new ArgumentNullException("path2");
			if (paths == null)
				throw new ArgumentNullException("paths");

			var strBuild = new StringBuilder(string.Empty);

			// build first portion from the first two paths
			var combinedPath1 = NormalizePath(path1) + NormalizePath(path2);
			// Two empty inputs yield "/" so the root is never the empty string; the extra paths
			// are appended after this.
			if (string.IsNullOrEmpty(combinedPath1))
				combinedPath1 = FolderSeparator.ToString();

			strBuild.Append(combinedPath1);

			// build the final part from the rest
			foreach (var path in paths)
			{
				// Each part becomes "/part" without a trailing separator, e.g. ("a/", "b", "c")
				// gives "/a/b/c".
				strBuild.Append(NormalizePath(path));
			}

			return strBuild.ToString();
		}

		public static string[] GetNestedPathAsArray(string path)
		{
			if (path == null)
				throw new ArgumentNullException("path");

			if (path.Length == 0)
				throw new ArgumentException(Properties.Resources.ParameterPathMustNotBeEmpty, "path");
			
			// Leading, trailing or doubled separators produce empty elements, e.g. "/a/b" gives
			// "", "a", "b".
			return path.Split(FolderSeparator);
		}

		/// <summary>
		/// 	Determines whether a path is absolute.
		/// </summary>
		/// <param name="path">the path which has to be chekced</param>
		/// <returns><em>true</em> if the path is absolute; otherwise, <em>false</em>.</returns>
		public static bool IsAbsolutePath(string path)
		{
			if (path == null)
				throw new ArgumentNullException("path");

			return path.StartsWith(FolderSeparator.ToString());
		}

		/// <summary>
		/// 	Determines whether the specified path is a nested one.
		/// </summary>
		/// <param name="path">the path which has to be checked</param>
		/// <returns>
		/// 	<em>true</em> if the path is a nested one; otherwise, <em>false</em>.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// 	if parameter <paramref name="path"/> contains <em>null</em>
		/// </exception>
		public static bool IsNestedPath(string path)
		{
			if (path == null)
				throw new ArgumentNullException("path");

			// True when there is no separator (-1) in a name of length one or more, or a separator
			// anywhere but the last character; "a/" is not nested.
			return (path.IndexOf(FolderSeparator) < path.Length - 1);
		}

		/// <summary>
		/// 	Determines whether the specified path is a relative one.
		/// </summary>
		/// <param name="path">the path which has to be checked</param>
		/// <returns>
		/// 	<em>true</em> if the path is a relative one; otherwise, <em>false</em>.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// 	if parameter <paramref name="path"/> contains <em>null</em>
		/// </exception>
		public static bool IsRelativePath(string path)
		{
			if (path == null)
				throw new ArgumentNullException("path");

			return !path.StartsWith(FolderSeparator.ToString());
		}

		private static string BuildFinalPath(Stack<string> pathStack, bool isAbsolutePath)
		{
			if (pathStack == null)
				throw new ArgumentNullException("pathStack");

			// Canonicalizing a path whose parts all cancel out, such as "." or "a/..", yields
			// the root or an empty relative path.
			if (pathStack.Count == 0)
				return isAbsolutePath ? FolderSeparator.ToString() : string.Empty;

			try
			{
				string path = "";
				while (pathStack.Count > 0)
					path = pathStack.Pop() + FolderSeparator + path;
				if (isAbsolutePath)
					path = FolderSeparator + path;

				// remove last character if necessary
				if (path.EndsWith(FolderSeparator.ToString()))
					path = path.Substring(0, path.Length - 1);

				return path;
			}
			catch (InvalidOperationException exception)
			{
				throw new ArgumentException(Properties.Resources.TheParameterPathStackIsWrong, exception);
			}
		}

		private static void BuildStack(Stack<string> pathStack, string path, char separator)
		{
			if (pathStack == null)
				throw new ArgumentNullException("pathStack");
			if (path == null)
				throw new ArgumentNullException("path");

			string[] parts = path.Split(separator);
			foreach (string part in parts)
			{
				if (string.IsNullOrEmpty(part) || part == DirectoryHoldString)
					continue;

				if (part == DirectoryGoUpString)
				{
					if (pathStack.Count != 0)
						pathStack.Pop();
				}
				else
					pathStack.Push(part);
			}
		}

		public static IVirtualFile SearchFileInLoadedAssemblies(string reference, IVirtualFolder parentFolder)
		{
			// The last segment is looked up as a file name; everything before the last separator
			// is a folder path inside each assembly folder.
			string @namespace = reference;
			var path = string.Empty;

			var separatorIndex = reference.LastIndexOf(FolderSeparator);
			if (separatorIndex != -1)
			{
				path = reference.Substring(0, separatorIndex);
				@namespace = reference.Substring(separatorIndex + 1);
			}

			foreach (var assemblyFolder in LoadedAssemblies(parentFolder))
			{
				IVirtualFolder folder = assemblyFolder;
				// Assemblies are searched in AppDomain order and the first match wins; a missing
				// subfolder just skips that assembly.
				if (string.IsNullOrEmpty(path) || assemblyFolder.TryGetFolder(path, out folder))
				{
					IVirtualFile file;
					if (folder.TryGetFile(@namespace, out file))
						return file;
				}
			}

			throw new VirtualFileSystemException(
				Valvavel.Core.Common.Properties.Resources.FileNotFoundEitherTheFileDoesnTExistOrTheDefaultNamespaceWasNotSetCorrectly,
				new FileNotFoundException(reference));
		}

		private static IEnumerable<IVirtualFolder> LoadedAssemblies(IVirtualFolder parentFolder)
		{
			var assemblies = AppDomain.CurrentDomain.GetAssemblies();
			foreach (var assembly in assemblies)
			{
				// ignore dynamically generated assemblies
				if (assembly.ManifestModule is ModuleBuilder)
					continue;

				IVirtualFolder folder;
				// Each assembly folder is created and mounted once under its full name and reused
				// on later searches.
				if (! parentFolder.TryGetFolder(assembly.FullName, out folder))
				{
					folder = parentFolder.CreateFolder(assembly.FullName);
					folder.MountFolder(new AssemblyFolder(assembly));
				}

				if (folder != null)
					yield return folder;
			}
		}

		public bool TryGetFile(string name, out IVirtualFile file)
		{
			// search a absolut path	
			var index = name.LastIndexOf(FolderSeparator);
			// A plain name is looked up only in the root folder before the search path is tried.
			if (index == -1)
			{
				// search in the root folder
				if (_rootFolder.TryGetFile(name, out file))
					return true;
			}
			else
			{
				// search in a specific folder
				string foldername = name.Substring(0, index);
				string filename = name.Substring(index + 1);
				IVirtualFolder currentDir = _rootFolder;
				if (foldername.Length == 0 || TryGetFolder(foldername, out currentDir))
				{
					if (currentDir.TryGetFile(filename, out file))
						return true;
				}
			}

			//search in search path
			foreach (IVirtualFolder vFolder in _searchPath)
			{
				// The search path is tried with the full name even when it contains folders, in
				// list order, and the first match wins.
				if (vFolder.TryGetFile(name, out file))
					return true;
			}

			// The out value is reset so a partial hit from the earlier lookups never leaks to the
			// caller.
			file = null;
			return false;
		}

		public bool TryGetFolder(string name, out IVirtualFolder folder)
		{
			if (name == null)
				throw new ArgumentNullException("name");

			if (name.Length == 0)
				throw new ArgumentException(Properties.Resources.ParameterNameMustNotBeEmpty);

			// Only one leading separator is removed; the rest is resolved relative to the root
			// folder.
			if (name.StartsWith(FolderSeparator.ToString()))
				name = name.Substring(1);

			return RootFolder.TryGetFolder(name, out folder);
		}

		private static string NormalizePath(string path)
		{
			// ensure that each folder is separated through the FolderSeparator
			if (!IsAbsolutePath(path) && path.Length > 0)
				path = FolderSeparator + path;

			// the last character must not be a / in order to build
			// a path using the split methods
			if (path.EndsWith(FolderSeparator.ToString()))
				path = path.Substring(0, path.Length-1);
			return path;
		}

		#endregion
	}
}
