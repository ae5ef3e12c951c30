namespace Valvavel.Core.Common.VirtualFileSystem
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Reflection;
    using System.Reflection.Emit;

    using VALVAVEL.Core.Diagnostics.LoggingV4;

    using Valvavel.Core.Common.Properties;

    /// <summary>
    /// Class, which is an <see cref="IFolder"/> for assemblies.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("DefaultNamespace = {_defaultNamespace};")]
    public class AssemblyFolder : VirtualFileSystemEntry<IFolder>, IFolder
    {
        #region Static fields

        /// <summary>
        /// Logger field.
        /// </summary>
        private static readonly Logger _log = LogManager.GetCurrentClassLogger();

        #endregion

        #region Fields

        /// <summary>
        /// Assembly which will be "mapped" onto the <see cref="IFile"/> interface.
        /// </summary>
        private readonly Assembly _assembly;

        /// <summary>
        /// Resource names are kept with the default namespace and its dot already stripped, so
        /// "Foo.a.xsd" under "Foo" is stored as "a.xsd".
        /// </summary>
        private readonly EquatableCollection<string> _resourceNames = new EquatableCollection<string>();

        /// <summary>
        /// The default namespace.
        /// </summary>
        private readonly string _defaultNamespace;

        /// <summary>
        /// Internal used folder list.
        /// </summary>
        private IDictionary<string, string> _internalFolders;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="assemblyFile">Full Name of the assembly file.</param>
        /// <remarks>
        /// <para>
        /// The <paramref name="assemblyFile"/> must implement the full name of the assembly:
        /// <code>
        /// foo.dll
        /// </code>
        /// or
        /// <code>
        /// c:\bar\foo.dll
        /// </code>
        /// </para>
        /// </remarks>
        /// <exception cref="System.IO.FileNotFoundException">Exception which is thrown upon
        /// <paramref name="assemblyFile"/> could no be found.</exception>
        /// <exception cref="System.IO.FileNotFoundException">Exception which is thrown upon type
        /// could not be loaded.</exception>
        public AssemblyFolder( string assemblyFile ) :
            this( GetAssemblyFromString( assemblyFile ) )
        {
        }

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="assemblyFile">Full Name of the assembly file.</param>
        /// <param name="defaultNamespace">
        /// <para>
        /// A custom default name space, which will be prefixed before fileNames.
        /// </para>
        /// </param>
        /// <remarks>
        /// <para>
        /// The <paramref name="assemblyFile"/> must implement the full name of the assembly:
        /// <code>
        /// foo.dll
        /// </code>
        /// or
        /// <code>
        /// c:\bar\foo.dll
        /// </code>
        /// </para>
        /// <para>
        /// Hint: The <paramref name="defaultNamespace"/> will be prefixed to each resource e.g.
        /// schema file. Since the .NET Compile system calculates a resource name it is necessary
        /// to specify the default namespace. If it is not possible that will set the runtime into
        /// an unstable or unknown behaviour, since the resolved resource may not be the right one.
        /// </para>
        /// </remarks>
        /// <exception cref="System.IO.FileNotFoundException">Exception which is thrown upon
        /// <paramref name="assemblyFile"/> could no be found.</exception>
        /// <exception cref="System.IO.FileNotFoundException">Exception which is thrown upon type
        /// could not be loaded.</exception>
        public AssemblyFolder( string assemblyFile, string defaultNamespace ) :
            this( GetAssemblyFromString( assemblyFile ), defaultNamespace )
        {
        }

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="assembly">The assembly hosting the embedded resources.</param>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown upon no assembly passed.</exception>
        public AssemblyFolder( Assembly assembly ) :
            this( assembly,
                  GetDefaultNamespace( assembly ) )
        {
        }

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="assembly">The assembly hosting the embedded resources.</param>
        /// <param name="defaultNamespace">
        /// Default namespace which is predecessor of a resource name.</param>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown upon no assembly passed.</exception>
        /// <exception cref="ArgumentException">
        /// Thrown upon no passed name.</exception>
        public AssemblyFolder( Assembly assembly, string defaultNamespace ) :
            this( assembly, null, defaultNamespace )
        {
        }

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="assembly">The assembly hosting the embedded resources.</param>
        /// <param name="assemblyFullName">
        /// The fully qualified name of the assembly, or the name of the file that contains the
        /// manifest. </param>
        /// <param name="defaultNamespace">
        /// Default namespace which is predecessor of a resource name.</param>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown upon no assembly passed.</exception>
        private AssemblyFolder( Assembly assembly, string assemblyFullName, string defaultNamespace )
        {
            // All public constructors end here, so this is the one place that validates the
            // arguments.
            if( assembly == null )
            {
                throw new ArgumentNullException( "assembly" );
            }

            // An empty namespace is rejected here, so the empty-namespace branches below never run
            // for this class.
            if( string.IsNullOrEmpty( defaultNamespace ) )
            {
                throw new ArgumentException( "defaultNamespace" );
            }

            _assembly = assembly;
            _defaultNamespace = defaultNamespace;

            // Subfolders pass their own folder name here. The root falls back to the assembly's
            // full name.
            Name = string.IsNullOrEmpty( assemblyFullName ) ? assembly.FullName : assemblyFullName;
            // Every assembly folder, nested or not, reports the separator as its FullName.
            FullName = VirtualFileSystem.FolderSeparator.ToString();

            // Dynamic assemblies built through ModuleBuilder are skipped, leaving the folder with
            // no files.
            if( !( _assembly.ManifestModule is ModuleBuilder ) )
            {
                // Lets get the length of the default namespace, it might be empty but who cares?
                int defaultNamespaceLength = string.IsNullOrEmpty( _defaultNamespace ) ? 0 : _defaultNamespace.Length;

                // Only names that start with the namespace, with matching case, directly followed
                // by a dot are taken. For example "FooBar.x" under "Foo" is skipped.
                foreach( string resourceName in _assembly.GetManifestResourceNames() )
                {
                    // Test if the resource name is nothing!
                    if( string.IsNullOrEmpty( resourceName ) )
                    {
                        // We don't need to check that resource, since it is nothing.
                        continue;
                    }

                    // Let's check if we really need to bother with the default namespace or not.
                    if( string.IsNullOrEmpty( _defaultNamespace ) )
                    {
                        // Since it is not, so we don't care at all and just take it...
                        _resourceNames.Add( resourceName );
                    }
                    else
                    {
                        // Okay. It seems that we really should bother with the default namespace.
                        // Well lets check if we have a startswith.
                        if( resourceName.StartsWith( _defaultNamespace, StringComparison.Ordinal ) &&
                            resourceName.Length != defaultNamespaceLength &&
                            resourceName[ defaultNamespaceLength ] == '.' )
                        {
                            // Okay, it seems to be a match.
                            // So we need to check if we have a next period, then we just 
                            // need one between defaultNamespace and startIndex
                            int index = resourceName.IndexOf( ".", defaultNamespaceLength );

                            // We need to check if both are equal. That just
                            // means that we use an convention approach.
                            if( defaultNamespaceLength == index )
                            {
                                // Here the dot sits right after the namespace, so "Foo.a.xsd"
                                // becomes "a.xsd".
                                _resourceNames.Add( resourceName.Substring( defaultNamespaceLength + 1 ) );
                            }
                            else
                            {
                                // It seems that we need to remove the default namespace!
                                // 1. Get the startIndex, we need
                                // 2. Remove!
                                _resourceNames.Add( resourceName.Substring( index + 1 ) );
                            }
                        }
                    }
                }
            }

            // The count logged is the number of names kept, not the total number of manifest
            // resources.
            _log.Debug("AssemblyFolder created for '{0}' with {1} files", Name, _resourceNames.Count);
        }

        #endregion

        #region IFolder implementation

        /// <summary>
        /// Returns all embedded resources files ina  specified folder.
        /// </summary>
        public IEnumerable<IFile> Files
        {
            // A new AssemblyFile is built on each enumeration, so callers never share instances.
            get
            {
                foreach( string s in _resourceNames )
                {
                    yield return new AssemblyFile( s, _assembly, _defaultNamespace );
                }
            }
        }

        /// <summary>
        /// Gets a list of internal folders.
        /// </summary>
        /// <exception cref="VirtualFileSystemException">
        /// An error occured during loading the assembly.
        /// </exception>
        private IEnumerable<string> InternalFolders
        {
            get
            {
                // Folder names are computed once and cached. _resourceNames does not change after
                // construction, so the cache stays valid.
                if( _internalFolders == null )
                {
                    _internalFolders = new Dictionary<string, string>();
                    foreach(string name in _resourceNames)
                    {
                        // A name with more than one dot counts as lying inside a folder named by
                        // its first segment. "Sub.a.xsd" yields folder "Sub", while a plain
                        // "a.xsd" is a file of this folder.
                        string[] splits = name.Split(new char[] {'.'});

                        // Do we have a next defaultnamespace?
                        if( splits.Length > 2 )
                        {
                            // Okay, just assume that we have a folder...
                            // Yes! So lets get the namespace...
                            string newFolder = splits[0];

                            // Does the folders contain this key?
                            // if so, than we don't need add again.
                            if( !_internalFolders.ContainsKey( newFolder ) )
                            {
                                // Lets add the folder!
                                _internalFolders.Add( newFolder, newFolder );
                            }
                        }
                    }
                }

                // Returns all stuff.
                return _internalFolders.Values;
            }
        }

        /// <summary>
        /// Returns a list of sub folders.
        /// </summary>
        public IEnumerable<IFolder> Folders
        {
            get
            {
                IList<IFolder> folders = new List<IFolder>();
                
                // Iterate through all folders which does not contain a file!
                foreach( string folderName in InternalFolders )
                {
                    // Each subfolder extends the namespace by one segment. "Foo" and "Sub" give
                    // "Foo.Sub", and its constructor then strips that prefix from the resource
                    // names.
                    string newDefaultNamespace = string.Format(
                        CultureInfo.InvariantCulture,
                        "{0}.{1}",
                        _defaultNamespace,
                        folderName );

                    // Append folder!
                    folders.Add( new AssemblyFolder( _assembly, folderName, newDefaultNamespace ) );
                }

                return folders;
            }
        }

        #endregion

        #region Operator overloading

        #region Implementation of IVirtualFileSystemEntry<IFolder>

        /// <summary>
        /// Specifies wether the specified object implements equality with this instance.
        /// </summary>
        /// <param name="other">the object which is created compared with this instance.</param>
        /// <returns>Returns true on equal object, false otherwise.</returns>
        public override bool Equals( IFolder other )
        {
            // Equality needs the same assembly and namespace plus the base entry equality. Name is
            // not compared here.
            var otherObject = other as AssemblyFolder;
            if( otherObject == null )
            {
                return false;
            }

            return ( ( _assembly.Equals( otherObject._assembly ) ) &&
                     ( _defaultNamespace == otherObject._defaultNamespace ) && base.Equals( other ) );
        }

        #endregion

        /// <summary>
        /// Operator overloading for equality of two <see cref="AssemblyFolder"/>s.
        /// </summary>
        /// <param name="folder1">First folder.</param>
        /// <param name="folder2">Second folder.</param>
        /// <returns><b>True</b> on equality, <b>false</b> otherwise.</returns>
        public static bool operator ==( AssemblyFolder folder1, AssemblyFolder folder2 )
        {
            // THis block is necessary to lookup if the endpoint references are equal!
            if( ReferenceEquals( folder1, folder2 ) )
            {
                return true;
            }

            // A null left side with a non-null right side is unequal. Both-null was already
            // handled by the reference check above.
            if( ReferenceEquals( folder1, null ) && ( ( object )folder2 != null ) )
            {
                return false;
            }

            return folder1.Equals( folder2 );
        }

        /// <summary>
        /// Operator overloading for unequality of two <see cref="AssemblyFolder"/>s.
        /// </summary>
        /// <param name="folder1">First folder.</param>
        /// <param name="folder2">Second folder.</param>
        /// <returns><b>True</b> on unequality, <b>false</b> otherwise.</returns>
        public static bool operator != ( AssemblyFolder folder1, AssemblyFolder folder2 )
        {
            return ( ( folder1 == folder2 ) == false );
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Obtains information about an assembly.
        /// </summary>
        /// <param name="assemblyFile">Full Qualified Assembly Name to be obtained.</param>
        /// <returns>Returns an assembly on success.</returns>
        /// <exception cref="System.IO.FileNotFoundException">Exception which is thrown upon
        /// <paramref name="assemblyFile"/> could no be found.</exception>
        /// <exception cref="System.IO.FileNotFoundException">Exception which is thrown upon type
        /// could not be loaded.</exception>
        private static Assembly GetAssemblyFromString( string assemblyFile )
        {
            // LoadFrom loads by path and throws FileNotFoundException when the file is missing.
            return Assembly.LoadFrom( assemblyFile );
        }

        /// <summary>
        /// Gets the default namespace of the specified assembly.
        /// </summary>
        /// <param name="assembly">Assembly to be used.</param>
        /// <returns>A default namespace which prefixes the specified resource.</returns>
        /// <exception cref="ArgumentNullException">
        /// Thrown upon <paramref name="assembly"/> argument is null.</exception>
        private static string GetDefaultNamespace( Assembly assembly )
        {
            if( assembly == null )
            {
                throw new ArgumentNullException( "assembly" );
            }

            // First of all, lets check if we can take the default namespace attribute
            var defaultNamespaceAttribute =
                Attribute.GetCustomAttribute( assembly, typeof( DefaultNamespaceAttribute ), false )
                    as DefaultNamespaceAttribute;
            string defaultNamespace;

            // An explicit DefaultNamespaceAttribute wins over every guess made below.
            if( defaultNamespaceAttribute != null )
            {
                _log.Info(
                    Resources.TheDefaultNamespaceAttribute0WasSetAndWillBeUsedOnAssembly1,
                    defaultNamespaceAttribute.DefaultNamespace,
                    assembly.FullName );
                defaultNamespace = defaultNamespaceAttribute.DefaultNamespace;
            }
            else
            {
                // Okay, well lets do our best and we just take the assembly name!
                defaultNamespace = assembly.GetName().Name;

                // Well okay, lets figure out if they are a different in case of namespace!
                // We do this by comparing the resource names.
                string[] resources = assembly.GetManifestResourceNames();
                // Only the first resource name is inspected, so the guess depends on the order the
                // manifest returns.
                if( resources.Length > 0 )
                {
                    // We just take the first one!
                    string resourceName = resources[ 0 ];

                    // This test ignores case. A name without a dot keeps the assembly name.
                    if( resourceName.StartsWith( defaultNamespace, true, CultureInfo.InvariantCulture ) == false &&
                        resourceName.IndexOf( '.' ) >= 0 )
                    {
                        // The resource does not start with the assembly name at all,
                        // so we take the part in front of the first "." as namespace.
                        defaultNamespace = resourceName.Substring( 0, resourceName.IndexOf( '.' ) );

                        _log.Warn(
                            Resources.GuessedDefaultNamespaceForAssembly01,
                            assembly.FullName,
                            defaultNamespace );
                    }
                    else if( resourceName.StartsWith( defaultNamespace ) &&
                             ( resourceName.IndexOf( '.', defaultNamespace.Length ) > defaultNamespace.Length ) )
                    {
                        // The namespace starts with the assembly name, but the char next to it
                        // is not the separator, so we take the namespace up to the next ".".
                        defaultNamespace = resourceName.Substring( 0,
                                                                   resourceName.IndexOf(
                                                                       '.',
                                                                       defaultNamespace.Length + 1 ) );

                        _log.Warn(
                            Resources.GuessedDefaultNamespaceForAssembly01,
                            assembly.FullName,
                            defaultNamespace );
                    }
                    else
                    {
                        _log.Warn(
                            Resources.TheDefaultNamespaceSeemsToBeTheSameAsTheAssemblyName0,
                            assembly.FullName );
                    }
                }
                else
                {
                    // Okay, since we don't have any resourceNames we just print the message.
                    _log.Info(
                        Resources.
                            TheDefaultNamespaceSeemsToBeTheSameAsTheAssemblyName0,
                        assembly.FullName );
                }
            }

            return defaultNamespace;
        }

        #endregion

        #region Object overrides

        /// <summary>
        /// Specifies wether the specified object implements equality with this instance.
        /// </summary>
        /// <param name="obj">An object.</param>
        /// <returns>Returns true on equal value and false otherwise.</returns>
        public override bool Equals( object obj )
        {
            return Equals( obj as AssemblyFolder );
        }

        /// <summary>
        /// Serves a hash code to put this instance in a hash table container e.g. 
        /// <see cref="System.Collections.Hashtable"/> and <see cref="System.Collections.Generic.Dictionary{TKey,TValue}"/>
        /// </summary>
        /// <returns>An integer, representing a hash code.</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion
    }
}
