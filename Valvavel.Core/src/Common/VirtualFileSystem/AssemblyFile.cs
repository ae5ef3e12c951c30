namespace Valvavel.Core.Common.VirtualFileSystem
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Reflection;

    using Valvavel.Core.Common.Properties;

    /// <summary>
    /// Class which is an IFIle interface for an assembly.
    /// </summary>
    public class AssemblyFile : VirtualFileSystemEntry<IFile>,
                                IFile
    {
        #region Fields

        /// <summary>
        /// Field for an assembly.
        /// </summary>
        private readonly Assembly _assembly;

        /// <summary>
        /// The default namespace for that assembly.
        /// </summary>
        private readonly string _defaultNamespace;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="name">File name.</param>
        /// <param name="assembly">Assembly of that file.</param>
        /// <param name="defaultNamespace">The default namespace for that file.</param>
        /// <exception cref="System.ArgumentNullException">
        /// If <paramref name="assembly"/> or <paramref name="defaultNamespace"/> are <b>null</b>.
        /// </exception>
        /// <exception cref="VirtualFileSystemException">
        /// The <paramref name="name"/> is already in use inside that folder context.
        /// </exception>
        public AssemblyFile( string name, Assembly assembly, string defaultNamespace ) :
            base( name )
        {
            if( assembly == null )
            {
                throw new ArgumentNullException( "assembly" );
            }

            if( defaultNamespace == null )
            {
                throw new ArgumentNullException( "defaultNamespace" );
            }

            _assembly = assembly;
            _defaultNamespace = defaultNamespace;

            // With an empty namespace the full name has no dot before the file name, matching the
            // lookup Open makes. For example a location "c:\bin\foo.dll", namespace "Foo" and name
            // "a.xsd" give "c:\bin\foo.dll" + separator + "Foo.a.xsd".
            if( string.IsNullOrEmpty( _defaultNamespace ) )
            {
                FullName = string.Format( CultureInfo.InvariantCulture,
                                          "{0}{1}{2}",
                                          _assembly.Location,
                                          VirtualFileSystem.FolderSeparator,
                                          Name );
            }
            else
            {
                FullName = string.Format( CultureInfo.InvariantCulture,
                                          "{0}{1}{2}.{3}",
                                          _assembly.Location,
                                          VirtualFileSystem.FolderSeparator,
                                          _defaultNamespace,
                                          Name );
            }
        }

        #endregion

        #region IVirtualFileSystemEntry<IFile> implementation

        /// <summary>
        /// Specifies wether the specified object implements equality with this instance.
        /// </summary>
        /// <param name="other">the object which is created compared with this instance.</param>
        /// <returns>Returns true on equal object, false otherwise.</returns>
        public override bool Equals(IFile other)
        {
            // Only another AssemblyFile can be equal; any other IFile, or null, gives false.
            AssemblyFile otherObject = other as AssemblyFile;
            if( otherObject == null )
            {
                return false;
            }

            // Equality needs the same assembly, the same namespace string (compared ordinally) and
            // the base entry equality.
            return ( ( _assembly.Equals( otherObject._assembly ) ) &&
                     ( _defaultNamespace == otherObject._defaultNamespace ) &&
                     ( base.Equals( other ) ) );
        }

        #endregion

        #region Implementation of the IFile

        /// <summary>
        /// Opens the requested stream.
        /// </summary>
        /// <param name="mode">File mode. Only support <see cref="FileMode.Open"/></param>
        /// <param name="access">File access. Only supports <see cref="FileAccess.Read"/></param>
        /// <returns>A stream which is only able to read.</returns>
        /// <exception cref="VirtualFileSystemException">
        /// <para>
        /// If <paramref name="mode"/> != <see cref="FileMode.Open"/>
        /// </para>
        /// <para>
        /// <b>OR</b>
        /// </para>
        /// <para>
        /// <paramref name="access"/> != <see cref="FileAccess.Read"/>
        /// </para>
        /// </exception>
        public Stream Open( FileMode mode, FileAccess access )
        {
            // Embedded resources are read only, so only opening an existing entry for reading is
            // accepted.
            if( mode != FileMode.Open )
            {
                throw new VirtualFileSystemException(
                    Resources.TheFilemode0IsNotSupportedForThisType,
                    mode.ToString() );
            }

            if( access != FileAccess.Read )
            {
                throw new VirtualFileSystemException(
                    Resources.
                        TheFileAccess0IsNotSupportedForThisType,
                    access.ToString() );
            }

            // The resource name is rebuilt the same way as FullName, so "Foo" and "a.xsd" ask the
            // manifest for "Foo.a.xsd".
            if( string.IsNullOrEmpty( _defaultNamespace ) )
            {
                return _assembly.GetManifestResourceStream( Name );
            }
            // GetManifestResourceStream gives null rather than throwing when no resource of that
            // name exists, so callers may receive null.
            return
                _assembly.GetManifestResourceStream(
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "{0}.{1}",
                        _defaultNamespace,
                        Name ) );
        }

        #endregion

        #region Operator overloading

        /// <summary>
        /// Operator overloading for equality of two <see cref="AssemblyFile"/>s.
        /// </summary>
        /// <param name="file1">First file.</param>
        /// <param name="file2">Second file.</param>
        /// <returns><b>True</b> on equality, <b>false</b> otherwise.</returns>
        public static bool operator ==( AssemblyFile file1, AssemblyFile file2 )
        {
            // THis block is necessary to lookup if the endpoint references are equal!
            if( ReferenceEquals( file1, file2 ) )
            {
                return true;
            }

            // When file1 is null and file2 is not, the pair differs. Past this check file1 is not
            // null, because both-null was caught by the reference test.
            if( ReferenceEquals( file1, null ) && ( ( object )file2 != null ) )
            {
                return false;
            }

            return file1.Equals( file2 );
        }

        /// <summary>
        /// Operator overloading for unequality of two <see cref="AssemblyFile"/>s.
        /// </summary>
        /// <param name="file1">First file.</param>
        /// <param name="file2">Second file.</param>
        /// <returns><b>True</b> on unequality, <b>false</b> otherwise.</returns>
        public static bool operator !=( AssemblyFile file1, AssemblyFile file2 )
        {
            return ( ( file1 == file2 ) == false );
        }

        /// <summary>
        /// Compares both objects with each other.
        /// </summary>
        /// <param name="file1">File which is the source of the compare.</param>
        /// <param name="file2">The target file, to which the source will be compared.</param>
        /// <returns>A value less than zero, zero or greater than zero.</returns>
        public static int Compare( AssemblyFile file1, IFile file2 )
        {
            // Ordering needs an instance to call CompareTo on, so a null left side is rejected
            // instead of being sorted.
            if( file1 == null )
            {
                throw new ArgumentNullException( "file1" );
            }
            return file1.CompareTo(file2);
        }

        /// <summary>
        /// Specifies wether the specified object implements equality with this instance.
        /// </summary>
        /// <param name="obj">An object.</param>
        /// <returns>Returns true on equal value and false otherwise.</returns>
        public override bool Equals( object obj )
        {
            return Equals( obj as AssemblyFile );
        }

        /// <summary>
        /// Serves a hash code to put this instance in a hash table container e.g. 
        /// <see cref="System.Collections.Hashtable"/> and <see cref="System.Collections.Generic.Dictionary{TKey,TValue}"/>
        /// </summary>
        /// <returns>An integer, representing a hash code.</returns>
        public override int GetHashCode()
        {
            // The hash comes from the base entry only, so files equal under Equals still share a
            // hash even though assembly and namespace are left out.
            return base.GetHashCode();
        }

        /// <summary>
        /// Overloaded less then operator.
        /// </summary>
        /// <param name="file1">Object 1.</param>
        /// <param name="file2">Object 2.</param>
        /// <returns>Returns true on set is smaller, false on equal or grather than.</returns>
        public static bool operator <( AssemblyFile file1, AssemblyFile file2 )
        {
            // A null left operand throws ArgumentNullException through Compare instead of
            // returning false.
            return ( Compare( file1, file2 ) < 0 );
        }

        /// <summary>
        /// Overloaded grather then operator.
        /// </summary>
        /// <param name="file1">Object 1.</param>
        /// <param name="file2">Object 2.</param>
        /// <returns>Returns true on set is grather, false on equal or smaller than.</returns>
        public static bool operator >(AssemblyFile file1, AssemblyFile file2)
        {
            return ( Compare( file1, file2 ) > 0 );
        }

        #endregion
    }
}
