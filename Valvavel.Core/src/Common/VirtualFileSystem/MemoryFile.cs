namespace Valvavel.Core.Common.VirtualFileSystem
{
    using System;
    using System.IO;

    using Valvavel.Core.Common.Properties;

    /// <summary>
    /// Class, which holds a stream and can return a reachable.
    /// </summary>
    public class MemoryFile :
        VirtualFileSystemEntry<IFile>,
        IFile,
        IDisposable
    {
        /// <summary>
        /// the dispose of flag.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Data stream.
        /// </summary>
        private Stream _stream;

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        public MemoryFile() :
            base( string.Empty, string.Empty )
        {
        }

        /// <summary>
        /// Checks if the object is disposed. If so, a <see cref="ObjectDisposedException"/> is thrown.
        /// </summary>
        private void CheckIfObjectIsDisposed()
        {
            if( _disposed )
            {
                throw new ObjectDisposedException( GetType().ToString() );
            }
        }

        /// <summary>
        /// Finalizes the instance.
        /// </summary>
        ~MemoryFile()
        {
            // Finalization passes false so the managed stream is not touched, since it may already
            // be finalized.
            Dispose( false );
        }

        /// <summary>
        /// Releases the held stream.
        /// </summary>
        public void Dispose()
        {
            Dispose( true );
            GC.SuppressFinalize( this );
        }

        /// <summary>
        /// Dispose method.
        /// </summary>
        /// <param name="disposing">Specifies wether the method is called by destructor, or
        /// dispose function.</param>
        private void Dispose( bool disposing )
        {
            if( _disposed == false )
            {
                // The held stream is closed only on an explicit Dispose. Streams returned by Open
                // become unusable afterwards.
                if( disposing && ( _stream != null ) )
                {
                    _stream.Dispose();
                }
            }
            // Set outside the check, so repeated Dispose calls are harmless.
            _disposed = true;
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
            // Comparing a disposed file throws, so disposed instances cannot be used as keys or
            // searched for.
            CheckIfObjectIsDisposed();

            var otherObject = other as MemoryFile;
            if( otherObject == null )
            {
                return false;
            }

            // Equality also needs the very same stream instance. Two files that were never opened,
            // and so both have a null stream, compare equal when their base entries match.
            return _disposed.Equals( otherObject._disposed ) && base.Equals( other ) &&
                   Equals( _stream, otherObject._stream );
        }

        #endregion

        /// <summary>
        /// Opens the requested stream.
        /// </summary>
        /// <param name="mode">File mode. Only supports <see cref="FileMode.OpenOrCreate"/></param>
        /// <param name="access">File access. Only supports <see cref="FileAccess.ReadWrite"/></param>
        /// <returns>A stream which is able to read and write.</returns>
        /// <exception cref="VirtualFileSystemException">
        /// <para>
        /// If <paramref name="mode"/> != <see cref="FileMode.OpenOrCreate"/>
        /// </para>
        /// <para>
        /// <b>OR</b>
        /// </para>
        /// <para>
        /// <paramref name="access"/> != <see cref="FileAccess.ReadWrite"/>
        /// </para>
        /// </exception>
        public Stream Open( FileMode mode, FileAccess access )
        {
            CheckIfObjectIsDisposed();
            // Only OpenOrCreate with ReadWrite is accepted, because the same in-memory stream
            // serves both reading and writing.
            if( mode != FileMode.OpenOrCreate )
            {
                throw new VirtualFileSystemException(
                    Resources.TheFilemode0IsNotSupportedForThisType,
                    mode.ToString() );
            }

            if( access != FileAccess.ReadWrite )
            {
                throw new VirtualFileSystemException(
                    Resources.
                        TheFileAccess0IsNotSupportedForThisType,
                    access.ToString() );
            }

            // The stream is created lazily and the same instance is returned on every call,
            // rewound to the start. A stream closed by a caller is replaced by a new one holding
            // the same content.
            if( ( _stream == null ) || ( _stream.CanRead == false ) )
            {
                byte[] content = ( _stream == null ) ? new byte[0] : ( ( MemoryStream )_stream ).ToArray();
                _stream = new MemoryStream();
                _stream.Write( content, 0, content.Length );
            }

            _stream.Position = 0;
            return _stream;
        }

        #endregion

        #region Operator overloading

        /// <summary>
        /// Operator overloading for equality of two <see cref="MemoryFile"/>s.
        /// </summary>
        /// <param name="file1">First file.</param>
        /// <param name="file2">Second file.</param>
        /// <returns><b>True</b> on equality, <b>false</b> otherwise.</returns>
        public static bool operator ==( MemoryFile file1, MemoryFile file2 )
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
        /// Operator overloading for unequality of two <see cref="MemoryFile"/>s.
        /// </summary>
        /// <param name="file1">First file.</param>
        /// <param name="file2">Second file.</param>
        /// <returns><b>True</b> on unequality, <b>false</b> otherwise.</returns>
        public static bool operator !=( MemoryFile file1, MemoryFile file2 )
        {
            return ( ( file1 == file2 ) == false );
        }

        /// <summary>
        /// Specifies wether the specified object implements equality with this instance.
        /// </summary>
        /// <param name="obj">An object.</param>
        /// <returns>Returns true on equal value and false otherwise.</returns>
        public override bool Equals( object obj )
        {
            CheckIfObjectIsDisposed();
            return Equals( obj as MemoryFile );
        }

        /// <summary>
        /// Serves a hash code to put this instance in a hash table container e.g. 
        /// <see cref="System.Collections.Hashtable"/> and <see cref="System.Collections.Generic.Dictionary{TKey,TValue}"/>
        /// </summary>
        /// <returns>An integer, representing a hash code.</returns>
        public override int GetHashCode()
        {
            // Hashing a disposed file throws ObjectDisposedException.
            CheckIfObjectIsDisposed();
            return base.GetHashCode();
        }

        #endregion
    }
}
