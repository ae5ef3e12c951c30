using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Reflection.Emit;
using Valvavel.Core.Common.VirtualFileSystem;
using VALVAVEL.Core.Diagnostics.LoggingV4;
using Valvavel.Core.v4.Properties;

namespace Valvavel.Core.Common.VirtualFileSystem
{
    /// <summary>
    /// Represents an folder entry in an assembly.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Currently it is not specified what will happen if an resource name is the same but with different casing. 
    /// If two resources are given that has the same name but with different casing then the result will be undetermined if you try to open one of them.
    /// </para>
    /// </remarks>
    [DebuggerDisplay("DefaultNamespace = {" + nameof(_defaultNamespace) + "};")]
    public class AssemblyFolder : VirtualFileSystemEntry<IFolder>, IFolder
    {
        private static readonly Logger _log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The assembly containing the resources to read.
        /// </summary>
        private readonly Assembly _assembly;

        /// <summary>
        /// The default namespace.
        /// </summary>
        private readonly string _defaultNamespace;

        /// <summary>
        /// The resource names to fool the file system into believing that there exists actual files.
        /// </summary>
        private readonly EquatableCollection<string> _resourceNames = new EquatableCollection<string>();

        /// <summary>
        /// All internal folders.
        /// </summary>
        private IDictionary<string, string> _internalFolders;

        /// <summary>
        /// Initializes a new instance of the <see cref="AssemblyFolder"/> class.
        /// </summary>
        /// <param name="assemblyFile">The assembly file.</param>
        public AssemblyFolder(string assemblyFile) : this(GetAssemblyFromString(assemblyFile))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssemblyFolder"/> class.
        /// </summary>
        /// <param name="assemblyFile">The assembly file.</param>
        /// <param name="defaultNamespace">The default namespace.</param>
        public AssemblyFolder(string assemblyFile, string defaultNamespace) : this(GetAssemblyFromString(assemblyFile), defaultNamespace)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssemblyFolder"/> class.
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        public AssemblyFolder(Assembly assembly) : this(assembly, GetDefaultNamespace(assembly))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssemblyFolder"/> class.
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        /// <param name="defaultNamespace">The default namespace.</param>
        public AssemblyFolder(Assembly assembly, string defaultNamespace) : this(assembly, null, defaultNamespace)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssemblyFolder"/> class and allows the caller to specify the full name of the assembly.
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        /// <param name="assemblyFullName">The full name of the assembly.</param>
        /// <param name="defaultNamespace">The default namespace.</param>
        private AssemblyFolder(Assembly assembly, string assemblyFullName, string defaultNamespace)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException("assembly");
            }

            // An empty namespace is rejected here, so the empty-namespace branches below never run
            // through this constructor.
            if (string.IsNullOrEmpty(defaultNamespace))
            {
                throw new ArgumentException("defaultNamespace");
            }

            _assembly = assembly;
            _defaultNamespace = defaultNamespace;
            // Subfolders pass their segment name here, and the root uses the assembly's full name.
            Name = string.IsNullOrEmpty(assemblyFullName) ? assembly.FullName : assemblyFullName;
            FullName = VirtualFileSystem.FolderSeparator.ToString();

            // Dynamic assemblies built with ModuleBuilder are not asked for resources, so their
            // folder stays empty.
            if (!(_assembly.ManifestModule is ModuleBuilder))
            {
                int defaultNamespaceLength = string.IsNullOrEmpty(_defaultNamespace) ? 0 : _defaultNamespace.Length;
                foreach (string resource in _assembly.GetManifestResourceNames())
                {
                    if (!string.IsNullOrEmpty(resource))
                    {
                        if (string.IsNullOrEmpty(_defaultNamespace))
                        {
                            _resourceNames.Add(resource);
                            continue;
                        }

                        // Matching ignores case. A resource whose name equals the namespace
                        // exactly, or whose name continues the namespace without a dot, is skipped.
                        if (resource.StartsWith(_defaultNamespace, StringComparison.InvariantCultureIgnoreCase) && resource.Length != defaultNamespaceLength && resource[defaultNamespaceLength] == '.')
                        {
                            int index = resource.IndexOf(".", defaultNamespaceLength);
                            // When the dot comes straight after the prefix, the prefix and the dot
                            // are stripped, for example "My.App.Data.xml" under "My.App" gives
                            // "Data.xml". Names such as "My.AppX.Data.xml" do not reach this point.
                            if (defaultNamespaceLength == index)
                            {
                                _resourceNames.Add(resource.Substring(defaultNamespaceLength + 1));
                            }
                            else
                            {
                                _resourceNames.Add(resource.Substring(index + 1));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets all files in the folder.
        /// </summary>
        public IEnumerable<IFile> Files
        {
            get
            {
                // Every resource name is yielded, including dotted ones that Folders also reports
                // as subfolders.
                foreach (string name in _resourceNames)
                {
                    yield return new AssemblyFile(name, _assembly, _defaultNamespace);
                }
            }
        }

        /// <summary>
        /// Gets all the folders.
        /// </summary>
        public IEnumerable<IFolder> Folders
        {
            get
            {
                IList<IFolder> folders = new List<IFolder>();

                foreach (string internalFolder in InternalFolders)
                {
                    // The namespace of a subfolder is this folder's namespace followed by the
                    // segment, for example "My.App" and "Images" give "My.App.Images".
                    string defaultNamespace = string.Format(CultureInfo.InvariantCulture, "{0}.{1}", _defaultNamespace, internalFolder);
                    folders.Add(new AssemblyFolder(_assembly, internalFolder, defaultNamespace));
                }

                return folders;
            }
        }

        /// <summary>
        /// Gets all internal folders.
        /// </summary>
        private IEnumerable<string> InternalFolders
        {
            get
            {
                // Computed once on first use and kept. The key lookup is case-sensitive, so "Img"
                // and "img" become two separate folders.
                if (_internalFolders == null)
                {
                    _internalFolders = new Dictionary<string, string>();

                    foreach (string resourceName in _resourceNames)
                    {
                        string[] resources = resourceName.Split('.');
                        // A name with at most one dot, such as "a.xsd", is a file only and produces no folder.
                        if (resources.Length > 2)
                        {
                            string resource = resources[0];

                            if (!_internalFolders.ContainsKey(resource))
                            {
                                _internalFolders.Add(resource, resource);
                            }
                        }
                    }
                }

                return _internalFolders.Values;
            }
        }

        /// <summary>
        /// Determines whether the specified <see cref="object"/> is equal to the current <see cref="object"/>.
        /// </summary>
        /// <param name="other">The <see cref="object"/> to compare with the current <see cref="object"/>.</param>
        /// <returns><see langword="true"/> if the specified <see cref="object"/> is equal to the current <see cref="object"/>; otherwise, <see langword="false"/>.</returns>
        public override bool Equals(IFolder other)
        {
            AssemblyFolder folder = other as AssemblyFolder;
            if (folder == null)
            {
                return false;
            }

            // Names are not part of the comparison here, beyond what the base check covers.
            return _assembly.Equals(folder._assembly) && _defaultNamespace == folder._defaultNamespace && base.Equals(other);
        }

        /// <summary>
        /// Determines whether the <paramref name="folder1"/> has the same structure as the <paramref name="folder2"/>.
        /// </summary>
        /// <param name="folder1">The folder 1 to compare.</param>
        /// <param name="folder2">The folder 2 to compare.</param>
        /// <returns><see langword="true"/> if the specified <paramref name="folder1"/> has the same structure as the <paramref name="folder2"/>; otherwise, <see langword="false"/>.</returns>
        public static bool operator ==(AssemblyFolder folder1, AssemblyFolder folder2)
        {
            if (ReferenceEquals(folder1, folder2))
            {
                return true;
            }

            // When both sides are null, the reference check has already returned true.
            if (ReferenceEquals(folder1, null) && !ReferenceEquals(folder2, null))
            {
                return false;
            }

            return folder1.Equals(folder2);
        }

        /// <summary>
        /// Determines whether this the <paramref name="folder1"/> does not have the same structure as the <paramref name="folder2"/>.
        /// </summary>
        /// <param name="folder1">The folder 1 to compare.</param>
        /// <param name="folder2">The folder 2 to compare.</param>
        /// <returns><see langword="true"/> if the specified <paramref name="folder1"/> do not has the same structure as the <paramref name="folder2"/>; otherwise, <see langword="false"/>.</returns>
        public static bool operator !=(AssemblyFolder folder1, AssemblyFolder folder2)
        {
            return !(folder1 == folder2);
        }

        /// <summary>
        /// Gets the assembly from string.
        /// </summary>
        /// <param name="assemblyFile">The assembly file.</param>
        /// <returns>The assembly.</returns>
        private static Assembly GetAssemblyFromString(string assemblyFile)
        {
            // LoadFrom loads the assembly from a path, and its load errors are passed on to the
            // caller.
            return Assembly.LoadFrom(assemblyFile);
        }

        /// <summary>
        /// Returns the default namespace.
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        /// <returns>The Default namespace.</returns>
        private static string GetDefaultNamespace(Assembly assembly)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException("assembly");
            }

            // try to fetch DefaultNamespaceAttribute
            if (Attribute.GetCustomAttribute(assembly, typeof(DefaultNamespaceAttribute), false) is DefaultNamespaceAttribute defaultNamespaceAttribute)
            {
                // Found custom attribute
                _log.Info(Valvavel.Core.v4.Properties.Resources.TheDefaultNamespaceAttribute0WasSetAndWillBeUsedOnAssembly1, defaultNamespaceAttribute.DefaultNamespace, assembly.FullName);

                return defaultNamespaceAttribute.DefaultNamespace;
            }

            // Attribute not set, make a qualified guess on the answer
            string defaultNamespaceGuess = assembly.GetName().Name;
            string[] manifestResourceNames = assembly.GetManifestResourceNames();
            if (manifestResourceNames.Length != 0)
            {
                string firstManifestResourceName = manifestResourceNames[0];
                if (!firstManifestResourceName.StartsWith(defaultNamespaceGuess, true, CultureInfo.InvariantCulture) && firstManifestResourceName.IndexOf('.') >= 0)
                {
                    // When the first resource does not start with the assembly name, the text
                    // before its first dot is used, for example "Other.Data.xml" gives "Other". A
                    // resource with no dot in its name keeps the assembly name.
                    defaultNamespaceGuess = firstManifestResourceName.Substring(0, firstManifestResourceName.IndexOf('.'));
                    _log.Warn(Valvavel.Core.v4.Properties.Resources.GuessedDefaultNamespaceForAssembly01, assembly.FullName, defaultNamespaceGuess);
                }
                else if (firstManifestResourceName.StartsWith(defaultNamespaceGuess) && firstManifestResourceName.IndexOf('.', defaultNamespaceGuess.Length) > defaultNamespaceGuess.Length)
                {
                    defaultNamespaceGuess = firstManifestResourceName.Substring(0, firstManifestResourceName.IndexOf('.', defaultNamespaceGuess.Length + 1));
                    _log.Warn(Valvavel.Core.v4.Properties.Resources.GuessedDefaultNamespaceForAssembly01, assembly.FullName, defaultNamespaceGuess);
                }
                else
                {
                    _log.Warn(Valvavel.Core.v4.Properties.Resources.TheDefaultNamespaceSeemsToBeTheSameAsTheAssemblyName0, assembly.FullName);
                }
            }
            else
            {
                _log.Info(Valvavel.Core.v4.Properties.Resources.TheDefaultNamespaceSeemsToBeTheSameAsTheAssemblyName0, assembly.FullName);
            }

            return defaultNamespaceGuess;
        }

        /// <summary>
        /// Determines whether the specified <see cref="object"/> is equal to the current <see cref="object"/>.
        /// </summary>
        /// <param name="obj">The <see cref="object"/> to compare with the current <see cref="object"/>.</param>
        /// <returns><see langword="true"/> if the specified <see cref="object"/> is equal to the current <see cref="object"/>; otherwise, <see langword="false"/>.</returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as AssemblyFolder);
        }

        /// <summary>
        /// Serves as a hash function for a particular type. <see cref="GetHashCode"/> is suitable for use in hashing algorithms and data structures like a hash table.
        /// </summary>
        /// <returns>A hash code for the current <see cref="object"/>.</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
