namespace Valvavel.Core.Common.VirtualFileSystem
{
    using System;
    using System.IO;

    using Valvavel.Core.Common.Properties;

    /// <summary>
    /// Class, which conforms to the <see cref="IFile"/> interface.
    /// </summary>
    public class LocalFileSystemFile :
        VirtualFileSystemEntry<IFile>,
        IFile
    {
        private FileInfo _file;

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="path">The path to be mapped.</param>
        public LocalFileSystemFile( string path )
        {
            if( path == null )
            {
                throw new ArgumentNullException( "path" );
            }

            // FileInfo accepts a path to a file that does not exist. A missing file only shows up
            // when Open is called.
            InitFileNames( new FileInfo( path ) );
        }

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="file">The file to be mapped.</param>
        public LocalFileSystemFile( FileInfo file )
        {
            if( file == null )
            {
                throw new ArgumentNullException( "file" );
            }

            InitFileNames( file );
        }

        /// <summary>
        /// Initializes the file name.
        /// </summary>
        /// <param name="file">The file to be used.</param>
        private void InitFileNames( FileInfo file )
        {
            _file = file;
            // Name is the last path segment. FullName is the absolute path FileInfo resolves.
            Name = _file.Name;
            FullName = _file.FullName;
        }

        #region Implementation of IFile

        #region Implementation of IVirtualFileSystemEntry<IFile>

        /// <summary>
        /// Specifies wether the specified object implements equality with this instance.
        /// </summary>
        /// <param name="other">the object which is created compared with this instance.</param>
        /// <returns>Returns true on equal object, false otherwise.</returns>
        public override bool Equals( IFile other )
        {
            var otherObject = other as LocalFileSystemFile;
            if( otherObject == null )
            {
                return false;
            }

            // FileInfo does not override Equals, so the resolved full paths are compared instead,
            // and two instances built from the same path are equal.
            return ( ( string.Equals( _file.FullName, otherObject._file.FullName, StringComparison.Ordinal ) ) && ( base.Equals( other ) ) );
        }

        #endregion

        /// <summary>
        /// Opens the mapped file with the specific access and mode.
        /// </summary>
        /// <param name="mode">Filemode.</param>
        /// <param name="access">File access.</param>
        /// <returns>Returns a stream.</returns>
        public Stream Open( FileMode mode, FileAccess access )
        {
            // Mode and access go straight to FileInfo.Open, so every file-system exception passes
            // to the caller unchanged.
            return _file.Open( mode, access );
        }

        #endregion

        #region Operators

        /// <summary>
        /// Operator overloading for equality of two <see cref="LocalFileSystemFile"/>s.
        /// </summary>
        /// <param name="file1">First file.</param>
        /// <param name="file2">Second file.</param>
        /// <returns><b>True</b> on equality, <b>false</b> otherwise.</returns>
        public static bool operator ==( LocalFileSystemFile file1, LocalFileSystemFile file2 )
        {
            // THis block is necessary to lookup if the endpoint references are equal!
            if( ReferenceEquals( file1, file2 ) )
            {
                return true;
            }

            if( ReferenceEquals( file1, null ) && ( ( object )file2 != null ) )
            {
                return false;
            }

            return file1.Equals( file2 );
        }

        /// <summary>
        /// Operator overloading for unequality of two <see cref="LocalFileSystemFile"/>s.
        /// </summary>
        /// <param name="file1">First file.</param>
        /// <param name="file2">Second file.</param>
        /// <returns><b>True</b> on unequality, <b>false</b> otherwise.</returns>
        public static bool operator !=( LocalFileSystemFile file1, LocalFileSystemFile file2 )
        {
            return ( ( file1 == file2 ) == false );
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
            return Equals( obj as LocalFileSystemFile );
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
