namespace Valvavel.Core.Common.VirtualFileSystem {
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;

    using Valvavel.Core.Common.Properties;

    /// <summary>
    /// Class, which conforms to the <see cref="IFolder"/> interface.
    /// </summary>
    public class LocalFileSystemFolder :
        VirtualFileSystemEntry<IFolder>,
        IFolder {
        /// <summary>
        /// Local <see cref="DirectoryInfo"/> instance
        /// </summary>
        private readonly DirectoryInfo _folder;

        /// <summary>
        /// Reference to the VFS folder, so that we can return if we need any results
        /// </summary>
        private readonly IVirtualFolder _virtualFolder;

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="path">The path to be mapped.</param>
        /// <param name="virtualFolder">
        /// The virtual folder upon this instance. It can return the object itself.
        /// </param>
        public LocalFileSystemFolder(string path, IVirtualFolder virtualFolder) : this(path) {
            // This runs after this(path) has set the names, so a null virtual folder throws only
            // after the directory has been wrapped.
            if (virtualFolder == null) {
                throw new ArgumentNullException("virtualFolder");
            }
            _virtualFolder = virtualFolder;
        }

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="path">The path to be mapped.</param>
        public LocalFileSystemFolder(string path) {
            if (path == null) {
                throw new ArgumentNullException("path");
            }
            // DirectoryInfo accepts a missing directory. A missing directory only fails when its
            // contents are enumerated.
            _folder = new DirectoryInfo(path);
            InitNames();
        }

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="folder">The path to be mapped.</param>
        /// <param name="virtualFolder">
        /// The virtual folder upon this instance. It can return the object itself.
        /// </param>
        public LocalFileSystemFolder(DirectoryInfo folder,
                                     IVirtualFolder virtualFolder) : this(folder) {
            if (virtualFolder == null) {
                throw new ArgumentNullException("virtualFolder");
            }
            _virtualFolder = virtualFolder;
        }

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="folder">The path to be mapped.</param>
        public LocalFileSystemFolder(DirectoryInfo folder) {
            if (folder == null) {
                throw new ArgumentNullException("folder");
            }
            _folder = folder;
            InitNames();
        }

        /// <summary>
        /// Gets the folder files.
        /// </summary>
        /// <exception cref="VirtualFileSystemException">Problem occured during accessing the file
        /// system.</exception>
        public IEnumerable<IFile> Files {
            get {
                FileInfo[] files;
                // The listing is read on the first MoveNext of the iterator, not when the property
                // is read, so the exception surfaces during enumeration.
                try {
                    files = _folder.GetFiles();
                }
                catch (UnauthorizedAccessException e) {
                    // Since that exception only has a fields, lets copy it!
                    throw new VirtualFileSystemException(
                        string.Format(CultureInfo.InvariantCulture, Resources.AccessDenied0, _folder.FullName),
                        e);
                }

                foreach (FileInfo f in files) {
                    yield return new LocalFileSystemFile(f);
                }
            }
        }

        /// <summary>
        /// Gets the sub folders of the folder.
        /// </summary>
        /// <exception cref="VirtualFileSystemException">
        /// Problem occured during accessing the file system.
        /// </exception>
        public IEnumerable<IFolder> Folders {
            get {
                // Get's all sub folders.
                DirectoryInfo[] dirs;
                try {
                    dirs = _folder.GetDirectories();
                }
                catch (UnauthorizedAccessException e) {
                    // Since that exception only has a fields, lets copy it!
                    throw new VirtualFileSystemException(
                        string.Format(CultureInfo.InvariantCulture, Resources.AccessDenied0, _folder.FullName),
                        e);
                }

                foreach (DirectoryInfo dir in dirs) {
                    // Child folders are created without a virtual folder, so their _virtualFolder
                    // is null and they equal only other children that also lack one.
                    yield return new LocalFileSystemFolder(dir);
                }
            }
        }

        #region Implementation of IVirtualFileSystemEntry<IFolder>

        /// <summary>
        /// Specifies wether the specified object implements equality with this instance.
        /// </summary>
        /// <param name="other">the object which is created compared with this instance.</param>
        /// <returns>Returns true on equal object, false otherwise.</returns>
        public override bool Equals(IFolder other) {
            var otherObject = other as LocalFileSystemFolder;
            if (otherObject == null) {
                return false;
            }

            // _folder is not compared, so equality rests on the base entry and on the virtual
            // folder reference.
            return (base.Equals(other) && (_virtualFolder == otherObject._virtualFolder));
        }

        #endregion

        #region Operators

        /// <summary>
        /// Operator overloading for equality of two <see cref="LocalFileSystemFolder"/>s.
        /// </summary>
        /// <param name="folder1">First folder.</param>
        /// <param name="folder2">Second folder.</param>
        /// <returns><b>True</b> on equality, <b>false</b> otherwise.</returns>
        public static bool operator ==(LocalFileSystemFolder folder1, LocalFileSystemFolder folder2) {
            // THis block is necessary to lookup if the endpoint references are equal!
            if (ReferenceEquals(folder1, folder2)) {
                return true;
            }

            if (ReferenceEquals(folder1, null) && ((object)folder2 != null)) {
                return false;
            }

            return folder1.Equals(folder2);
        }

        /// <summary>
        /// Operator overloading for unequality of two <see cref="LocalFileSystemFolder"/>s.
        /// </summary>
        /// <param name="folder1">First folder.</param>
        /// <param name="folder2">Second folder.</param>
        /// <returns><b>True</b> on unequality, <b>false</b> otherwise.</returns>
        public static bool operator !=(LocalFileSystemFolder folder1,
                                       LocalFileSystemFolder folder2) {
            return ((folder1 == folder2) == false);
        }

        #endregion

        #region Object overrides

        /// <summary>
        /// Specifies wether the specified object implements equality with this instance.
        /// </summary>
        /// <param name="obj">An object.</param>
        /// <returns>Returns true on equal value and false otherwise.</returns>
        public override bool Equals(object obj) {
            return Equals(obj as LocalFileSystemFolder);
        }

        /// <summary>
        /// Serves a hash code to put this instance in a hash table container e.g. 
        /// <see cref="System.Collections.Hashtable"/> and <see cref="System.Collections.Generic.Dictionary{TKey,TValue}"/>
        /// </summary>
        /// <returns>An integer, representing a hash code.</returns>
        public override int GetHashCode() {
            return base.GetHashCode();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Initializes the names.
        /// </summary>
        private void InitNames() {
            // Name and FullName come from DirectoryInfo, so relative paths are resolved against
            // the current directory.
            Name = _folder.Name;
            FullName = _folder.FullName;
        }

        #endregion
    }
}
