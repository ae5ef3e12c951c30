using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using Valvavel.Core.v4.Properties;

namespace Valvavel.Core.Common.VirtualFileSystem
{
	/// <summary>
	/// A simple helper class that initializes a virtual file system so that it can handle legacy calls, such as via stream reader who take a string instead of a stream.
	/// </summary>
	public class VfsLegacyHelper
	{
		/// <summary>
		/// Specifies which legacy folders will be supported.
		/// </summary>
		public enum SupportedLegacyFolders
		{
			/// <summary>
			/// Supports "file", "auto" and "res"
			/// </summary>
			All = 0,

			/// <summary>
			/// Supports "file" and "res"
			/// </summary>
			WithoutAutoFolder = 1
		}

		/// <summary>
		/// Names of the root folders that each legacy prefix maps to.
		/// </summary>
		private const string _autoFolderName = "%% auto %%";
		private const string _autoSchema = "auto:";
		private const string _fileFolderName = "%% file %%";
		private const string _fileSchema = "file:";
		private const string _resFolderName = "%% res %%";
		private const string _assemblySchema = "res:";

		private readonly SupportedLegacyFolders _supportedLegacyFolders;
		private readonly IVirtualFileSystem _vfs;
		private readonly IVirtualFolder _fileFolder;
		private readonly IVirtualFolder _resFolder;
		private readonly IVirtualFolder _autoFolder;

		/// <summary>
		///  Initializes a new instance of the <b>VfsLegacyHelper</b> class with the specified virtual file system and supporting all legacy folders.
		/// </summary>
		/// <param name="vfs">The virtual file system.</param>
		/// <exception cref="ArgumentNullException">If <paramref name="vfs"/> is <b>null</b>.</exception>
		public VfsLegacyHelper(IVirtualFileSystem vfs) : this(vfs, SupportedLegacyFolders.All)
		{
		}

		/// <summary>
		///  Initializes a new instance of the <b>VfsLegacyHelper</b> class with the specified virtual file system and supported folder option.
		/// </summary>
		/// <param name="vfs">The virtual file system.</param>
		/// <param name="supportedLegacyFolders">Specifies which legacy folders are supported.</param>
		/// <exception cref="ArgumentNullException">If <paramref name="vfs"/> is <b>null</b>.</exception>
		public VfsLegacyHelper(IVirtualFileSystem vfs, SupportedLegacyFolders supportedLegacyFolders)
		{
			if ( vfs == null )
			{
				throw new ArgumentNullException("vfs");
			}

			_vfs = vfs;
			_supportedLegacyFolders = supportedLegacyFolders;

			// GetEntryAssembly is null when unmanaged code is the host, so the executing assembly
			// stands in.
			Assembly entryAssembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
			string entryPath = entryAssembly == null ? AppDomain.CurrentDomain.BaseDirectory : entryAssembly.Location;

			//Add absolute file system "file" folder for application directory
			_fileFolder = _vfs.RootFolder.CreateFolder(FileFolderName);
			// The file folder shows the directory of the entry assembly; later
			// AddFileSystemDirectory calls add subfolders beneath it.
			_fileFolder.MountFolder(new LocalFileSystemFolder(Path.GetDirectoryName(entryPath)));

			//Add legacy res folder
			_resFolder = vfs.RootFolder.CreateFolder(ResFolderName);

			if ( supportedLegacyFolders == SupportedLegacyFolders.All )
			{
				//Add legacy auto folder
				_autoFolder = _vfs.RootFolder.CreateFolder(AutoFolderName);

				Assembly executingAssembly = Assembly.GetExecutingAssembly();
				AddAssemblyFolder(executingAssembly);

				// Must follow the creation of both folders; auto: looks in the file folder first
				// and then in the res folder.
				_autoFolder.MountFolder(new JoinedFolder(new[] { _fileFolder, _resFolder }));
			}
		}

		/// <summary>
		/// Gets a string representation of the assembly schema.
		/// </summary>
		public static string AssemblySchema
		{
			get { return _assemblySchema; }
		}
		/// <summary>
		/// Gets a string representation of the auto folder name.
		/// </summary>
		public static string AutoFolderName
		{
			get { return _autoFolderName; }
		}
		/// <summary>
		/// Gets a string representation of the auto schema.
		/// </summary>
		public static string AutoSchema
		{
			get { return _autoSchema; }
		}
		/// <summary>
		/// Gets a string representation of the file folder name.
		/// </summary>
		public static string FileFolderName
		{
			get { return _fileFolderName; }
		}
		/// <summary>
		/// Gets a string representation of the file schema.
		/// </summary>
		public static string FileSchema
		{
			get { return _fileSchema; }
		}
		/// <summary>
		/// Gets a string representation of the res folder name.
		/// </summary>
		public static string ResFolderName
		{
			get { return _resFolderName; }
		}

		private void AddAssemblyFolder(Assembly assembly)
		{
			//There are cases in .NET were assemblies are compiled on the fly.
			//These assemblies are not saved to disk, thus trying to get its filename
			//will result in an exception.
			if ( assembly == null )
			{
				throw new ArgumentNullException("assembly");
			}

			// Dynamic assemblies have a ModuleBuilder as manifest module and are skipped without
			// adding a folder.
			if ( assembly.ManifestModule is ModuleBuilder )
			{
				return;
			}

			IVirtualFolder virtualFolder;
			// Keyed by assembly full name, so repeated calls for one assembly mount it only once.
			if ( !_resFolder.TryGetFolder(assembly.FullName, out virtualFolder) )
			{
				virtualFolder = _resFolder.CreateFolder(assembly.FullName);
				virtualFolder.MountFolder(new AssemblyFolder(assembly));
			}
		}

		/// <summary>
		/// Adds a local file system folder to the virtual "file" folder and initializes it with the specified local directory.
		/// </summary>
		/// <param name="directoryPath">The absolute path to the directory.</param>
		public void AddFileSystemDirectory(String directoryPath)
		{
			if ( string.IsNullOrEmpty(directoryPath) )
			{
				throw new ArgumentException(Resources.DirectoryPathIsNullOrEmpty);
			}

			// The whole path becomes a single child name under the file folder, and a path already
			// added is ignored.
			if ( !_fileFolder.ExistsFolder(directoryPath) )
			{
				_fileFolder.CreateFolder(directoryPath).MountFolder(new LocalFileSystemFolder(directoryPath));
			}
		}

		/// <summary>
		/// Gets the stream of the file that's defined in the specified assembly explicitly.
		/// </summary>
		/// <param name="targetAssembly">The target assembly.</param>
		/// <param name="reference">A legacy reference.</param>
		/// <returns></returns>
		public Stream GetStream(Assembly targetAssembly, String reference)
		{
			if ( targetAssembly == null )
			{
				throw new ArgumentNullException("targetAssembly");
			}

			if ( String.IsNullOrEmpty(reference) )
			{
				throw new ArgumentNullException("reference");
			}

			// Ordinal-agnostic StartsWith here is culture-sensitive; only the auto: prefix is
			// refused in WithoutAutoFolder mode.
			if ( ( _supportedLegacyFolders == SupportedLegacyFolders.WithoutAutoFolder ) && reference.StartsWith(AutoSchema) )
			{
				throw new ArgumentException(Resources.TheAutoSchemaIsNotSupportedForThisInstance);
			}
			
			AddAssemblyFolder(targetAssembly);

			// Whatever precedes the first colon is dropped, so "file:a.txt", "res:a.txt" and
			// "a.txt" all resolve inside targetAssembly; a reference with no colon is used whole,
			// since IndexOf returns -1.
			string filePath = VirtualFileSystem.CombinePath("/", _resFolderName, targetAssembly.FullName, reference.Substring(reference.IndexOf(':') + 1));

			IVirtualFile file;
			if ( _vfs.TryGetFile(filePath, out file) )
			{
				return file.Open(FileMode.Open, FileAccess.Read);
			}

			// The file-not-found error is wrapped as the inner exception of a
			// VirtualFileSystemException.
			throw new VirtualFileSystemException(Resources.FileNotFoundEitherTheFileDoesnTExistOrTheDefaultNamespaceWasNotSetCorrectly, new FileNotFoundException(reference));
		}

		/// <summary>
		/// Gets the stream of the file that's specified in the file system path or the file's default namespace path.
		/// </summary>
		/// <param name="reference">A legacy reference.</param>
		/// <returns></returns>
		public Stream GetStream(String reference)
		{
			// A null reference throws NullReferenceException here, and an unknown prefix throws
			// ArgumentException.
			string filePath = ParseLegacyReference(reference);

			IVirtualFile file;
			if ( _vfs.TryGetFile(filePath, out file) )
			{
				return file.Open(FileMode.Open, FileAccess.Read);
			}
			
			// Falls back to a search of loaded assemblies using the part after the first colon,
			// for any prefix.
			file = VirtualFileSystem.SearchFileInLoadedAssemblies(reference.Substring(reference.IndexOf(':') + 1), _resFolder);
			return file.Open(FileMode.Open, FileAccess.Read);
		}

		/// <summary>
		/// Converts a given legacy reference to an V2 compatible virtual file system path.
		/// </summary>
		/// <param name="reference">A legacy reference.</param>
		/// <exception cref="ArgumentException">If the virtual file system schema doesn't match any supported legacy reference.</exception>
		/// <returns>The converted virtual file system path.</returns>
		private static string ParseLegacyReference(string reference)
		{
			
			string filePath;
			// Checked in order: file:, res:, auto:. "res:x" becomes the path "/%% res %%/x".
			if ( reference.StartsWith(FileSchema) )
			{
				filePath = VirtualFileSystem.CombinePath("/", FileFolderName, reference.Substring(FileSchema.Length));
			}
			else if ( reference.StartsWith(AssemblySchema) )
			{
				filePath = VirtualFileSystem.CombinePath("/", ResFolderName, reference.Substring(AssemblySchema.Length));
			}
			else if ( reference.StartsWith(AutoSchema) )
			{
				filePath = VirtualFileSystem.CombinePath("/", AutoFolderName, reference.Substring(AutoSchema.Length));
			}
			else
			{
				throw new ArgumentException(Resources.UnknownLegacyAccessType0Recognized, reference);
			}

			return filePath;
		}
	}
}
