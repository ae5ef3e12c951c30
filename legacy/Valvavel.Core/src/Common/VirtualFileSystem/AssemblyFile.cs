using System;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace Valvavel.Core.Common.VirtualFileSystem
{
    /// <summary>
    /// Makes it possible to open resources in an assembly as if they are actual files.
    /// </summary>
    public class AssemblyFile : VirtualFileSystemEntry<IFile>, IFile
    {
        /// <summary>
        /// The assembly where the resource is located.
        /// </summary>
        private readonly Assembly _assembly;

        /// <summary>
        /// The default namespace of the resource.
        /// </summary>
        private readonly string _defaultNamespace;

        /// <summary>
        /// Initializes a new instance of the <see cref="AssemblyFile"/> class.
        /// </summary>
        /// <param name="name">The name of the file.</param>
        /// <param name="assembly">The assembly.</param>
        /// <param name="defaultNamespace">The default namespace.</param>
        public AssemblyFile(string name, Assembly assembly, string defaultNamespace)
            : base(name)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException("assembly");
            }

            if (defaultNamespace == null)
            {
                throw new ArgumentNullException("defaultNamespace");
            }

            _assembly = assembly;
            _defaultNamespace = defaultNamespace;

            // With an empty namespace, the name itself is the resource name. Otherwise the
            // namespace and the name are joined with a dot, for example "My.App" and "Data.xml"
            // give "My.App.Data.xml".
            if (string.IsNullOrEmpty(_defaultNamespace))
            {
                FullName = string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}", _assembly.CodeBase, VirtualFileSystem.FolderSeparator, Name);
            }
            else
            {
                FullName = string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}.{3}", _assembly.CodeBase, VirtualFileSystem.FolderSeparator, _defaultNamespace, Name);
            }
        }

        /// <summary>
        /// Determines whether the specified <see cref="object"/> is equal to the current <see cref="object"/>.
        /// </summary>
        /// <param name="other">The <see cref="object"/> to compare with the current <see cref="object"/>.</param>
        /// <returns><see langword="true"/> if the specified <see cref="object"/> is equal to the current <see cref="object"/>; otherwise, <see langword="false"/>.</returns>
        public override bool Equals(IFile other)
        {
            AssemblyFile file = other as AssemblyFile;
            if (file == null)
            {
                return false;
            }

            // Files compare equal only when they come from the same assembly, use the same
            // namespace with the same case, and pass the base comparison.
            return _assembly.Equals(file._assembly) && _defaultNamespace == file._defaultNamespace && base.Equals(other);
        }

        /// <summary>
        /// Opens the resource specified in the file object using the specified mode and access.
        /// </summary>
        /// <param name="mode">The file mode.</param>
        /// <param name="access">The file access.</param>
        /// <returns>The opened stream.</returns>
        public Stream Open(FileMode mode, FileAccess access)
        {
            // Resources can only be opened and read. Every other mode and access is rejected.
            if (mode != FileMode.Open)
            {
                throw new VirtualFileSystemException(Valvavel.Core.v4.Properties.Resources.TheFilemode0IsNotSupportedForThisType, mode.ToString());
            }

            if (access != FileAccess.Read)
            {
                throw new VirtualFileSystemException(Valvavel.Core.v4.Properties.Resources.TheFileAccess0IsNotSupportedForThisType, access.ToString());
            }

            if (string.IsNullOrEmpty(_defaultNamespace))
            {
                // GetManifestResourceStream returns null when the resource does not exist.
                return _assembly.GetManifestResourceStream(Name);
            }

            return _assembly.GetManifestResourceStream(string.Format(CultureInfo.InvariantCulture, "{0}.{1}", _defaultNamespace, Name));
        }

        /// <summary>
        /// Determines whether the <paramref name="file1"/> has the same structure as the <paramref name="file2"/>.
        /// </summary>
        /// <param name="file1">The file 1 to compare.</param>
        /// <param name="file2">The file 2 to compare.</param>
        /// <returns><see langword="true"/> if the specified <paramref name="file1"/> has the same structure as the <paramref name="file2"/>; otherwise, <see langword="false"/>.</returns>
        public static bool operator ==(AssemblyFile file1, AssemblyFile file2)
        {
            if (ReferenceEquals(file1, file2))
            {
                return true;
            }

            // When both sides are null, the reference check above has already returned true.
            if (ReferenceEquals(file1, null) && !ReferenceEquals(file2, null))
            {
                return false;
            }

            return file1.Equals(file2);
        }

        /// <summary>
        /// Determines whether this the <paramref name="file1"/> does not have the same structure as the <paramref name="file2"/>.
        /// </summary>
        /// <param name="file1">The file 1 to compare.</param>
        /// <param name="file2">The file 2 to compare.</param>
        /// <returns><see langword="true"/> if the specified <paramref name="file1"/> do not has the same structure as the <paramref name="file2"/>; otherwise, <see langword="false"/>.</returns>
        public static bool operator !=(AssemblyFile file1, AssemblyFile file2)
        {
            return !(file1 == file2);
        }

        /// <summary>
        /// Indicates whether this, <paramref name="file1"/> has a lower structure then the <paramref name="file2"/>.
        /// </summary>
        /// <param name="file1">The file 1 to compare.</param>
        /// <param name="file2">The file 2 to compare.</param>
        /// <returns><see langword="true"/> if if this <paramref name="file1"/> is lower then the <paramref name="file2"/>; otherwise, <see langword="false"/>.</returns>
        public static bool operator <(AssemblyFile file1, AssemblyFile file2)
        {
            return Compare(file1, file2) < 0;
        }

        /// <summary>
        /// Indicates whether this, <paramref name="file1"/> has a higher structure then the <paramref name="file2"/>.
        /// </summary>
        /// <param name="file1">The file 1 to compare.</param>
        /// <param name="file2">The file 2 to compare.</param>
        /// <returns><see langword="true"/> if if this <paramref name="file1"/> is higher then the <paramref name="file2"/>; otherwise, <see langword="false"/>.</returns>
        public static bool operator >(AssemblyFile file1, AssemblyFile file2)
        {
            return Compare(file1, file2) > 0;
        }

        /// <summary>
        /// Compares the structure of two VirtualFileSystem objects and indicates whether the
        /// first structure is lower then, equal to, or higher then the structure of the second object.
        /// </summary>
        /// <param name="file1">The file to compare.</param>
        /// <param name="file2">The file2 to compare against file1.</param>
        /// <returns>Zero if file2 has the same structure as file1.
        /// A value less than zero if file1 is lower then file2.
        /// A value greater than zero if file1 is higher then file2</returns>
        public static int Compare(AssemblyFile file1, IFile file2)
        {
            // The first operand must not be null. The handling of a null second operand is left to
            // CompareTo.
            if (file1 == null)
            {
                // throw argument exception, first should not be null
                throw new ArgumentNullException("file1");
            }

            return file1.CompareTo(file2);
        }

        /// <summary>
        /// Determines whether the specified <see cref="object"/> is equal to the current <see cref="object"/>.
        /// </summary>
        /// <param name="obj">The <see cref="object"/> to compare with the current <see cref="object"/>.</param>
        /// <returns><see langword="true"/> if the specified <see cref="object"/> is equal to the current <see cref="object"/>; otherwise, <see langword="false"/>.</returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as AssemblyFile);
        }

        /// <summary>
        /// Serves as a hash function for a particular type. <see cref="GetHashCode"/> is suitable for use in hashing algorithms and data structures like a hash table.
        /// </summary>
        /// <returns>A hash code for the current <see cref="object"/>.</returns>
        public override int GetHashCode()
        {
            // The hash comes from the base only. This stays consistent with Equals, which adds
            // conditions but never removes any.
            return base.GetHashCode();
        }
    }
}
