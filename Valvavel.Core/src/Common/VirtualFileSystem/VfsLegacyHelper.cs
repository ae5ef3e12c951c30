using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;

using Valvavel.Core.Common.Properties;

namespace Valvavel.Core.Common.VirtualFileSystem {
    /// <summary>
    /// This maps prefixed references, "file:", "res:" and "auto:", onto fixed folders under the
    /// virtual root.
    /// </summary>
    public class VfsLegacyHelper {
        private const string _autoFolderName = "%% auto %%";
        private const string _autoSchema = "auto:";
        private const string _fileFolderName = "%% file %%";
        private const string _fileSchema = "file:";
        private const string _resFolderName = "%% res %%";
        private readonly SupportedLegacyFolders _supportedLegacyFolders;
        private readonly IVirtualFileSystem _vfs;
        private readonly IVirtualFolder _fileFolder;
        private readonly IVirtualFolder _resFolder;
        private readonly IVirtualFolder _autoFolder;
        private const string _assemblySchema = "res:";

        public VfsLegacyHelper(IVirtualFileSystem vfs) : this(vfs, SupportedLegacyFolders.All) {
        }

        public VfsLegacyHelper(IVirtualFileSystem vfs, SupportedLegacyFolders supportedLegacyFolders) {
            if (vfs == null) {
                throw new ArgumentNullException("vfs");
            }
            _vfs = vfs;
            _supportedLegacyFolders = supportedLegacyFolders;

            // Okay, create default file system!
            Assembly entryAssembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            var curPath = entryAssembly == null ? AppDomain.CurrentDomain.BaseDirectory : entryAssembly.Location;

            // First of all, lets create the files related folder!
            _fileFolder = _vfs.RootFolder.CreateFolder( FileFolderName );
            // "file:" references resolve relative to the directory that holds the entry assembly.
            _fileFolder.MountFolder( new LocalFileSystemFolder( Path.GetDirectoryName(curPath) ) );


            // Second, create the res folder...
            _resFolder = vfs.RootFolder.CreateFolder( ResFolderName );

            // Only in All mode does the auto folder exist, joining the file and res folders in
            // that order, so local files come first.
            if( _supportedLegacyFolders == SupportedLegacyFolders.All ) {
                // And the auto folder
                _autoFolder = _vfs.RootFolder.CreateFolder( AutoFolderName );

                // Okay. We need to add at least the assemblies for the executing
                // assembly too.
                Assembly execAssembly = Assembly.GetExecutingAssembly();
                // The res folder is seeded with this library's own assembly. In WithoutAutoFolder
                // mode assemblies are added only through GetStream.
                AddAssemblyFolder( execAssembly );

                // Since the auto folder combines all other joins
                _autoFolder.MountFolder( new JoinedFolder( new[] {_fileFolder, _resFolder} ) );
            }
        }

        public static string AssemblySchema {
            get { return _assemblySchema; }
        }

        public static string AutoFolderName {
            get { return _autoFolderName; }
        }

        public static string AutoSchema {
            get { return _autoSchema; }
        }

        public static string FileFolderName {
            get { return _fileFolderName; }
        }

        public static string FileSchema {
            get { return _fileSchema; }
        }

        public static string ResFolderName {
            get { return _resFolderName; }
        }


        /// <summary>
        /// Method which adds an assembly to the res folder.
        /// </summary>
        /// <param name="assembly">Assembly to be added.</param>
        private void AddAssemblyFolder( Assembly assembly ) {
            if( assembly == null ) {
                throw new ArgumentNullException( "assembly" );
            }

            // Since ModuleBuilder is a dynamic assembly, there are no resources embedded
            // in them.
            if( assembly.ManifestModule is ModuleBuilder ) {
                return;
            }

            // Lets retrieve that folder...
            IVirtualFolder assemblyFolder;
            // An assembly is mounted once under its full name. Later calls find the folder and do
            // nothing.
            if( !_resFolder.TryGetFolder( assembly.FullName, out assemblyFolder ) ) {
                // Not found, we need to create directory
                assemblyFolder = _resFolder.CreateFolder( assembly.FullName );

                // and we need to map the folder
                assemblyFolder.MountFolder( new AssemblyFolder( assembly ) );
            }
        }

        /// <summary>
        /// Adds a local directory with fileSystemPath recursively and with all its files as e.g.
        /// schemas to the virtual file system.<br/>
        /// Thereby files can be accessed later with the relative path from the <see
        /// cref="IBootstrapper.RootFolder"/> location. If within a nested sub directory
        /// ResolveFile(somedir/config.xml) is needed to resolve the absolute file path. If this
        /// method is called from elsewhere than the <see cref="IBootstrapper"/> class you must
        /// call the global resolver method: GetPath(...) after invocation.
        /// </summary>
        /// <param name="directoryPath">Absolute path to a local file system directory</param>
        /// <exception cref="System.ArgumentException">Thrown upon the directory path is null or an
        /// empty string.</exception>
        /// <seealso cref="IVirtualFileSystem.RootFolder"/>
        public void AddFileSystemDirectory( string directoryPath ) {
            if( string.IsNullOrEmpty( directoryPath ) ) {
                throw new ArgumentException( Resources.DirectoryPathIsNullOrEmpty );
            }

            // Check if that folder exists, but don't recurse!
            if( !_fileFolder.ExistsFolder( directoryPath ) ) {
                // Not a known resolver, so we need to create the directroy.
                _fileFolder.CreateFolder( directoryPath )
                    .MountFolder( new LocalFileSystemFolder( directoryPath ) );
            }
        }

        /// <summary>
        /// Gets a stream of the target assembly identified by assembly.
        /// </summary>
        /// <param name="targetAssembly">
        /// assembly to lookup for the reference argument. Use this method if you are going to
        /// lookup a file that ends in getXXX. Simply don't use ".." path syntax. This function is
        /// also called by the bootstrapper if it fails to load the assembly in.
        /// </param>
        /// <param name="reference">
        /// reference, the reference, e.g.
        /// "res:File.ext" This method is only invoked by the <see cref="IBootstrapper"/> interface
        /// </param>
        /// <returns>Returns a stream with the required file, otherwise a <see cref="VirtualFileSystemException"/> upon failure.</returns>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown upon <paramref name="targetAssembly"/> is null
        /// <para>
        /// <b>OR</b>
        /// </para>
        /// <paramref name="reference"/> is null or an empty string.
        /// </exception>
        /// <exception cref="System.ArgumentException">
        /// Thrown upon <paramref name="reference"/> schema <see cref="AutoSchema"/> or when the
        /// stream can not be opened in the given mode and access.
        /// </exception>
        /// <exception cref="System.IO.IOException">Thrown upon the requested file can not be found.
        /// </exception>
        ///
        /// <note type="description">
        /// The method starts lookup from the Root folder. And it queries the res folder with an
        /// assembly directory. If it is not present, it will introduced automatically. And the
        /// getXXX itself should be avoided by platform specific implementations. Use assemblies,
        /// or use the plugin project type...
        /// </note>
        public Stream GetStream( Assembly targetAssembly, String reference ) {
            if( targetAssembly == null ) {
                throw new ArgumentNullException( "targetAssembly" );
            }

            if( string.IsNullOrEmpty( reference ) ) {
                throw new ArgumentNullException( "reference" );
            }

            // Only the auto prefix is refused in this mode. The other prefixes are passed on.
            if( (_supportedLegacyFolders == SupportedLegacyFolders.WithoutAutoFolder) &&
                reference.StartsWith( AutoSchema ) ) {
                throw new ArgumentException( Resources.TheAutoSchemaIsNotSupportedForThisInstance );
            }

            // Before we do all the other stuff we need first add the targetAssembly
            AddAssemblyFolder( targetAssembly );

            // Everything after the first colon is used, whatever the prefix. "res:a.xsd" maps to
            // "/%% res %%/<assembly full name>/a.xsd".
            string virtualFilePath = VirtualFileSystem.CombinePath( "/",
                                                                    _resFolderName,
                                                                    targetAssembly.FullName,
                                                                    reference.Substring( reference.IndexOf( ':' ) + 1 ) );

            // Check if the file exists, otherwise try to search the file in the assembly.
            IVirtualFile file;
            if( _vfs.TryGetFile( virtualFilePath, out file ) ) {
                // Hurray, it exists and it was mapped to assemlby...
                // so we just need to return it.
                return file.Open( FileMode.Open, FileAccess.Read );
            }

            // No file available!
            throw new VirtualFileSystemException( Resources.FileNotFoundEitherTheFileDoesnTExistOrTheDefaultNamespaceWasNotSetCorrectly, new FileNotFoundException( reference ) );
        }

        /// <summary>
        /// Gets a stream of file path..<br/>
        /// Usage:
        /// <para>
        /// GetStream ("ref:path/file.ext")
        /// </para>
        /// </summary>
        ///
        /// <param name="reference">
        /// The reference and the path to a file in a schema style.
        /// </param>
        ///
        /// <returns>
        /// A stream object.
        /// </returns>
        public Stream GetStream( String reference ) {
            // An unknown prefix throws ArgumentException here, before any lookup is made.
            string resolvedReference = ParseLegacyReference( reference );

            IVirtualFile file;
            if( _vfs.TryGetFile( resolvedReference, out file ) ) {
                return file.Open( FileMode.Open, FileAccess.Read );
            }

            // Okay, so we need to search for it in our assemblies.
            file = VirtualFileSystem.SearchFileInLoadedAssemblies( reference.Substring( reference.IndexOf(':') + 1 ), _resFolder );
            return file.Open( FileMode.Open, FileAccess.Read );
        }

        /// <summary>
        /// Parses legcay references and maps them to our new system.
        /// </summary>
        /// <param name="reference">Reference to be mapped.</param>
        /// <returns>Returns a new reference style.</returns>
        /// <exception cref="ArgumentException">Thrown upon unknown legacy reference.</exception>
        private static string ParseLegacyReference( string reference ) {
            string resolvedReference;
            // Prefix tests are case-sensitive and culture-sensitive, so "File:" is rejected as
            // unknown.
            if( reference.StartsWith( FileSchema ) ) {
                resolvedReference = VirtualFileSystem.CombinePath( "/", FileFolderName, reference.Substring( FileSchema.Length ) );
            } else if( reference.StartsWith( AssemblySchema ) ) {
                resolvedReference = VirtualFileSystem.CombinePath( "/", ResFolderName, reference.Substring( AssemblySchema.Length ) );
            } else if( reference.StartsWith( AutoSchema ) ) {
                resolvedReference = VirtualFileSystem.CombinePath( "/", AutoFolderName, reference.Substring( AutoSchema.Length ) );
            } else {
                throw new ArgumentException( Resources.UnknownLegacyAccessType0Recognized, reference );
            }
            return resolvedReference;
        }


        public enum SupportedLegacyFolders {
            All, WithoutAutoFolder
        }
    }
}
