namespace Valvavel.Core.Common.VirtualFileSystem
{
    using System;
    using System.Collections.Generic;

    using Valvavel.Core.Common.Properties;

    /// <summary>
    /// Class, which combines many folders.
    /// </summary>
    public class JoinedFolder : VirtualFileSystemEntry<IFolder>,
                                IFolder
    {
        #region Fields

        /// <summary>
        /// The joined collection.
        /// </summary>
        private readonly EquatableCollection<IVirtualFolder> _folders;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="folders">Collection of joinable folders.</param>
        /// <exception cref="ArgumentNullException">Thrown upon <paramref name="folders"/>
        /// is null. (Folder collection the list)</exception>
        /// <exception cref="ArgumentException">Thrown upon <paramref name="folders"/> has a null
        /// value.</exception>
        public JoinedFolder( ICollection<IVirtualFolder> folders )
        {
            // A null entry is rejected up front, so enumeration later never has to check for it.
            if( folders == null )
            {
                throw new ArgumentNullException( "folders" );
            }

            // The folders are copied, so later changes to the caller's collection do not affect
            // this instance.
            _folders = new EquatableCollection<IVirtualFolder>( folders.Count );
            foreach( IVirtualFolder folder in folders )
            {
                if( folder == null )
                {
                    throw new ArgumentNullException( Resources.NullValueInFoldersCollection );
                }
                _folders.Add( folder );
            }
        }

        #endregion

        #region IFolder implementation

        /// <summary>
        /// Returns the files of the joined folders.
        /// </summary>
        public IEnumerable<IFile> Files
        {
            get
            {
                // Files are yielded in the order the folders were joined. Duplicates across
                // folders are not merged.
                foreach( IVirtualFolder virtualFolder in _folders )
                {
                    foreach( IFile file in GetFiles( virtualFolder ) )
                    {
                        yield return file;
                    }
                }
            }
        }

        /// <summary>
        /// Gets a list of all files in a specified folder collection.
        /// </summary>
        /// <param name="parent">Parental folder.</param>
        /// <returns>Returns a collection of all files inside that folders.</returns>
        private static IEnumerable<IFile> GetFiles( IVirtualFolder parent )
        {
            // A mounted folder delegates to its mounted content. An unmounted one is walked
            // recursively through its virtual subfolders.
            if( parent.IsMounted )
            {
                foreach( IFile f in parent.MountedFolder.Files )
                {
                    yield return f;
                }
            }
            else
            {
                // Files that sit directly in an unmounted virtual folder are not yielded; only
                // files reached through mounted descendants are.
                foreach( IVirtualFolder f in parent.Folders )
                {
                    foreach( IFile file in GetFiles( f ) )
                    {
                        yield return file;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the folders of the joined folder.
        /// </summary>
        public IEnumerable<IFolder> Folders
        {
            get
            {
                foreach( IVirtualFolder virtualFolder in _folders )
                {
                    foreach( IFolder folder in GetFolders( virtualFolder ) )
                    {
                        yield return folder;
                    }
                }
            }
        }

        /// <summary>
        /// Gets a list of all folders in a specified folder collection.
        /// </summary>
        /// <param name="parent">Parental folder.</param>
        /// <returns>Returns a collection of all folders inside that folders.</returns>
        private static IEnumerable<IFolder> GetFolders( IVirtualFolder parent )
        {
            // This mirrors GetFiles: only folders from mounted descendants are returned.
            if( parent.IsMounted )
            {
                foreach( IFolder f in parent.MountedFolder.Folders )
                {
                    yield return f;
                }
            }
            else
            {
                foreach( IVirtualFolder f in parent.Folders )
                {
                    foreach( IFolder folder in GetFolders( f ) )
                    {
                        yield return folder;
                    }
                }
            }
        }

        #endregion

        #region Implementation of IVirtualFileSystemEntry<IFolder>

        /// <summary>
        /// Specifies wether the specified object implements equality with this instance.
        /// </summary>
        /// <param name="other">the object which is created compared with this instance.</param>
        /// <returns>Returns true on equal object, false otherwise.</returns>
        public override bool Equals( IFolder other )
        {
            var otherObject = other as JoinedFolder;
            if( otherObject == null )
            {
                return false;
            }

            // The joined lists must hold equal folders in the same order.
            return ( ( _folders.Equals( otherObject._folders ) ) && ( base.Equals( other ) ) );
        }

        #endregion

        #region Operators

        /// <summary>
        /// Operator overloading for equality of two <see cref="JoinedFolder"/>s.
        /// </summary>
        /// <param name="folder1">First folder.</param>
        /// <param name="folder2">Second folder.</param>
        /// <returns><b>True</b> on equality, <b>false</b> otherwise.</returns>
        public static bool operator ==( JoinedFolder folder1, JoinedFolder folder2 )
        {
            // THis block is necessary to lookup if the endpoint references are equal!
            if( ReferenceEquals( folder1, folder2 ) )
            {
                return true;
            }

            if( ReferenceEquals( folder1, null ) && ( ( object )folder2 != null ) )
            {
                return false;
            }

            return folder1.Equals( folder2 );
        }

        /// <summary>
        /// Operator overloading for unequality of two <see cref="JoinedFolder"/>s.
        /// </summary>
        /// <param name="folder1">First folder.</param>
        /// <param name="folder2">Second folder.</param>
        /// <returns><b>True</b> on unequality, <b>false</b> otherwise.</returns>
        public static bool operator !=( JoinedFolder folder1, JoinedFolder folder2 )
        {
            return ( ( folder1 == folder2 ) == false );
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
            return Equals( obj as JoinedFolder );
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

        #region Folder management

        /// <summary>
        /// Adds a folder to the joined folders.
        /// </summary>
        /// <param name="folder">Folder to be joined.</param>
        /// <exception cref="ArgumentNullException">Thrown upon <paramref name="folder"/> is null.</exception>
        public void AddFolder( IVirtualFolder folder )
        {
            if( folder == null )
            {
                throw new ArgumentNullException( "folder" );
            }

            _folders.Add( folder );
        }

        /// <summary>
        /// Removes a folder from the joined folders.
        /// </summary>
        /// <param name="folder">Folder to be removed.</param>
        /// <returns><b>True</b> if the folder was removed, <b>false</b> otherwise.</returns>
        /// <exception cref="ArgumentNullException">Thrown upon <paramref name="folder"/> is null.</exception>
        public bool RemoveFolder( IVirtualFolder folder )
        {
            if( folder == null )
            {
                throw new ArgumentNullException( "folder" );
            }

            // Remove matches by Equals, so it removes the first equal folder, not necessarily the
            // same instance.
            return _folders.Remove( folder );
        }

        #endregion
    }
}
