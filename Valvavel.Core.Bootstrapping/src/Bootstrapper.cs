using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

using Valvavel.Core.Bootstrapping.Properties;

namespace Valvavel.Core.Bootstrapping
{
    /// <summary>
    /// The Bootstrapper is initializing the Realm with all the available fragments.
    /// </summary>
    public class Bootstrapper : IBootstrapper
    {
        /// <summary>
        /// Key under which the default fragment path is stored in the same dictionary as the other
        /// fragment paths, so the default shares the FragmentPathes map.
        /// </summary>
        private const string _defaultFragmentPathKey = "default";
        private const string _path = "PATH";
        /// <summary>
        /// Created eagerly by the static initializer, so the AppDomain event handlers are hooked
        /// before any caller reaches Instance.
        /// </summary>
        private static readonly IBootstrapper _instance = new Bootstrapper();
        private readonly IDictionary<string, string> _fragmentPathes = new Dictionary<string, string>();

        #region Members and Properties

        private Type _realmType;
        private object _realmInstance;

        private bool _isSearchPathInitialized;
        private bool _isEnvironmentInitialized;
        private bool _isKernelInitialized;


        /// <summary>
        /// Keyed by full assembly name (name, version, culture, public key token), so two versions
        /// of the same library are tracked as separate entries.
        /// </summary>
        private readonly Dictionary<string, Assembly> _alreadyLoadedAssemblies = new Dictionary<string, Assembly>();

        private readonly object _lock = new object();

        private IEnumerable<string> _assemblySearchPathCollection = new List<string>();

        public IEnumerable<string> AssemblySearchPathCollection
        {
            get { return _assemblySearchPathCollection; }
        }

        #endregion Members and Properties

        #region Constructor

        private Bootstrapper()
        {
            // Seeds the cache with everything already in the domain so later resolves reuse those
            // assemblies instead of loading a second copy from a search folder. Dynamic assemblies
            // are skipped because they have no file to compare against.
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!assembly.IsDynamic)
                {
                    var fullName = assembly.GetName().FullName;
                    if (!_alreadyLoadedAssemblies.ContainsKey(fullName))
                    {
                        _alreadyLoadedAssemblies.Add(fullName, assembly);
                    }
                }
            }
            // Both handlers stay attached for the lifetime of the AppDomain; the singleton is
            // never unhooked.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomainAssemblyResolve;
            AppDomain.CurrentDomain.AssemblyLoad += CurrentDomainAssemblyLoad;
        }

        /// <summary>
        /// Initializes the current <see cref="IBootstrapper"/> instance.
        /// </summary>
        /// <param name="assemblySearchPathCollection">A collection of search paths that will be used to search for dependent assemblies.</param>
        /// <param name="environmentPathCollection">A set of additional path entries that will be appended to the environment's PATH variables.</param>
        /// <param name="kernelInfoCollection">A list of <see cref="IKernelInfo"/> which specifies all required kernels and their respective fragmentpathes.</param>
        /// <param name="realmPath">The realm path. Should not be null.</param>
        public void Initialize(
            IEnumerable<string> assemblySearchPathCollection,
            IEnumerable<string> environmentPathCollection,
            IEnumerable<IKernelInfo> kernelInfoCollection, string realmPath)
        {
            // The order matters: the search path must be set before kernels load, because
            // resolving their dependencies goes through FindAssembly. Each step throws if it has
            // already been done, so Initialize can run only once.
            InitializeSearchPath(assemblySearchPathCollection);
            InitializeEnvironment(environmentPathCollection);
            InitializeKernels(kernelInfoCollection, realmPath);
        }

        public void InitializeSearchPath(
            IEnumerable<string> assemblySearchPathCollection)
        {
            lock (_lock)
            {
                if (!_isSearchPathInitialized)
                {
                    // The sequence is stored, not copied, and is enumerated again on every
                    // resolve, so a lazy or mutable sequence is re-read each time.
                    _assemblySearchPathCollection = assemblySearchPathCollection;
                    _isSearchPathInitialized = true;
                }
                else
                {
                    // Search paths can be set only once; a second call throws instead of replacing
                    // them.
                    throw new BootstrapperInitializationException(Resources.SearchPathInitialized);
                }
            }
        }

        public void InitializeEnvironment(
            IEnumerable<string> environmentPathCollection)
        {
            lock (_lock)
            {
                if (!_isEnvironmentInitialized)
                {
                    // Runs PATH changes before the kernels load so that native libraries in the
                    // added folders can be found.
                    SetUpEnvironments(environmentPathCollection);
                    _isEnvironmentInitialized = true;
                }
                else
                {
                    throw new BootstrapperInitializationException(
                        Resources.EnvironmentsInitialized);
                }
            }
        }

        /// <summary>
        /// Shares the single kernel flag with the path-based overload, so only one of the two
        /// overloads can ever succeed.
        /// </summary>
        public void InitializeKernels<TRealm>(IEnumerable<IKernelInfo> kernelInfoCollection) where TRealm : class
        {
            lock (_lock)
            {
                if (!_isKernelInitialized)
                {
                    SetupKernelEnvironments<TRealm>(kernelInfoCollection);
                    _isKernelInitialized = true;
                }
                else
                {
                    throw new BootstrapperInitializationException(
                        Resources.KernelsInitialized);
                }
            }
        }

        public void InitializeKernels(IEnumerable<IKernelInfo> kernelInfoCollection, string realmPath)
        {
            lock (_lock)
            {
                if (!_isKernelInitialized)
                {
                    SetupKernelEnvironments(kernelInfoCollection, realmPath);
                    _isKernelInitialized = true;
                }
                else
                {
                    throw new BootstrapperInitializationException(
                        Resources.KernelsInitialized);
                }
            }
        }

        public static IBootstrapper Instance
        {
            get { return _instance; }
        }

        public string DefaultFragmentPath
        {
            get
            {
                string fragmentPath;
                _fragmentPathes.TryGetValue(_defaultFragmentPathKey, out fragmentPath);
                // Path.GetFullPath throws when no default has been set, because TryGetValue then
                // leaves fragmentPath null. Check HasDefaultFragmentPath first.
                return Path.GetFullPath(fragmentPath);
            }
            set { _fragmentPathes[_defaultFragmentPathKey] = value; }
        }

        /// <summary>
        /// Returns true, when a default fragment path has been defined.
        /// </summary>
        public bool HasDefaultFragmentPath
        {
            get { return _fragmentPathes.ContainsKey(_defaultFragmentPathKey); }
        }

        /// <summary>
        /// Determines the default fragment path, which is based on the location of the executing assembly 
        /// (which is assumed to be the startup assembly).
        /// </summary>
        /// <param name="fragmentSubDirectory">The fragment subdirectory, may not be empty.</param>
        /// <returns>A combined path that consists of the location of the executing assembly and the given fragment subdirectory</returns>
        /// <exception cref="InvalidOperationException">When the directory to the executing assembly cannot be determined.</exception>
        public string DetermineDefaultFragmentPath(string fragmentSubDirectory)
        {
            // Uses the location of this bootstrapper assembly. If it was loaded from a byte array,
            // Location is empty and the method throws.
            var startupDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (string.IsNullOrEmpty(startupDirectory))
            {
                throw new InvalidOperationException(Resources.AssemblyPathNull);
            }
            // A rooted fragmentSubDirectory replaces startupDirectory in Combine instead of being
            // appended to it.
            return Path.GetFullPath(Path.Combine(startupDirectory, fragmentSubDirectory));
        }

        public IDictionary<string, string> FragmentPathes
        {
            get { return _fragmentPathes; }
        }

        #endregion Constructor

        #region Private methods

        /// <summary>
        /// Resolves an assembly from the given file and sets up a realm.
        /// </summary>
        /// <param name="kernelInfos">The kernel path.</param>
        /// <param name="realmPath">The realm path.</param>
        private void SetupKernelEnvironments(
            IEnumerable<IKernelInfo> kernelInfos, string realmPath)
        {
            // The realm is created only once; later calls reuse the existing realm, even when a
            // different realmPath is passed.
            if (_realmInstance == null)
            {
                // get the current realm
                var realmFileInfo = GetFileInfo(realmPath);
                var realmAssembly = RegisterAssembly(realmFileInfo);
                // GetType returns null when the type name is not found, and the following
                // reflection call then fails with a NullReferenceException.
                _realmType = realmAssembly.GetType(Resources.Realm);
                _realmInstance = GetRealmInstance(_realmType);
            }

            foreach (var kernelInfo in kernelInfos)
            {
                SetupKernel(kernelInfo);
            }
        }

        private void SetupKernelEnvironments<TRealm>(
            IEnumerable<IKernelInfo> kernelInfos) where TRealm : class
        {
            if (_realmInstance == null)
            {
                // get the current realm
                _realmType = typeof (TRealm);
                _realmInstance = GetRealmInstance(_realmType);
            }

            foreach (var kernelInfo in kernelInfos)
            {
                SetupKernel(kernelInfo);
            }
        }

        /// <summary>
        /// Gets or sets the realm instance that is created at runtime and is the same as the property value of the Realm class.
        /// </summary>
        /// <value>The realm instance.</value>
        private static object GetRealmInstance(Type realmType)
        {
            var realmProperty = realmType.GetProperty(Resources.RealmInstance);
            // The realm is reached through a static property getter, hence the null target. The
            // property must be public and static.
            return realmProperty.GetGetMethod().Invoke(null, null);
        }

        /// <summary>
        /// Initializes the kernel environment and registers fragments.
        /// </summary>
        /// <param name="kernelInfo">The kernel info.</param>
        /// <exception cref="InvalidOperationException">Is thrown when the kernel type can not be determined.</exception>
        private void SetupKernel(IKernelInfo kernelInfo)
        {
            if (kernelInfo == null)
            {
                throw new ArgumentNullException("kernelInfo");
            }

            var kernelType = kernelInfo.KernelType;
            var kernelInterface = kernelInfo.KernelInterfaceType;
            // A non-empty KernelPath takes precedence: both types are then read from that
            // assembly, and any KernelType or KernelInterfaceType passed in is ignored.
            if (!string.IsNullOrEmpty(kernelInfo.KernelPath))
            {
                var kernelFile = GetFileInfo(kernelInfo.KernelPath);
                var assembly = RegisterAssembly(kernelFile);
                kernelType = assembly.GetType(Resources.Kernel);
                kernelInterface = assembly.GetType(Resources.KernelInterface);
            }
            else if (kernelInterface == null || kernelType == null)
            {
                throw new InvalidOperationException("Unable to deternine kernel types");
            }
            // Only the first kernel registered for an interface is kept; a later info with the
            // same interface gets the existing instance.
            var kernelInstance = GetOrRegisterKernel(kernelType, kernelInterface);

            // get the fragments for the kernel
            foreach (var fragmentPath in kernelInfo.FragmentPathes)
            {
                // Each wildcard key can map to several directories, and each pair is registered
                // separately. For example, "*.xml" mapped to two directories gives two
                // registrations.
                foreach (var fragmentDirectory in fragmentPath.Value)
                {
                    RegisterFragments(kernelType, kernelInstance, fragmentDirectory, fragmentPath.Key, kernelType.Assembly);
                }
            }
        }

        private static void SetUpEnvironments(
            IEnumerable<string> environmentPathCollection)
        {
            var pathBuilder = new StringBuilder();

            foreach (var path in environmentPathCollection)
            {
                pathBuilder.Append(path);
                // New entries are put in front of the existing PATH so they are searched first.
                // This changes only the process environment.
                pathBuilder.Append(Path.PathSeparator);
            }

            pathBuilder.Append(Environment.GetEnvironmentVariable(_path));
            Environment.SetEnvironmentVariable(_path, pathBuilder.ToString());
        }

        #endregion Private methods

        #region Event handler

        private void CurrentDomainAssemblyLoad(object sender, AssemblyLoadEventArgs args)
        {
            lock (_lock)
            {
                // Reflection-only loads also raise this event but cannot be executed, so they must
                // not enter the cache of reusable assemblies.
                if (args.LoadedAssembly.ReflectionOnly) return;
                var fullName = args.LoadedAssembly.GetName().FullName;
                if (!_alreadyLoadedAssemblies.ContainsKey(fullName))
                {
                    _alreadyLoadedAssemblies.Add(fullName, args.LoadedAssembly);
                }
            }            
        }

        private Assembly CurrentDomainAssemblyResolve(object sender, ResolveEventArgs args)
        {
            var assemblyName = args.Name.Split(',')[0].Trim() + ".dll";
            var foundAssemblyForResolve = FindAssembly(assemblyName);
            return foundAssemblyForResolve != null ? LoadAssemblyWithDependencies(foundAssemblyForResolve) : null;
        }

        /// <summary>
        /// Loads the whole dependency tree in order, dependencies first. The first loop walks the
        /// references depth-first as reflection-only assemblies. Popping toLoad then gives the
        /// deepest dependencies first, so each Assembly.LoadFrom finds its references already
        /// loaded.
        /// </summary>
        private Assembly LoadAssemblyWithDependencies(Assembly reflectionOnlyAssembly)
        {
            Assembly assembly;
            if (_alreadyLoadedAssemblies.TryGetValue(reflectionOnlyAssembly.GetName().FullName, out assembly)) return assembly;
            var visited = new List<string>();
            var toAnalyze = new Stack();
            var toLoad  = new Stack();
            // Dependencies are first looked for next to the requested assembly and only then in
            // the search paths.
            var location = string.IsNullOrEmpty(reflectionOnlyAssembly.Location) ? null : Path.GetDirectoryName(reflectionOnlyAssembly.Location);
            toAnalyze.Push(reflectionOnlyAssembly);
            while (toAnalyze.Count > 0)
            {
                var currentAssemblyToLoadDependencies = (Assembly) toAnalyze.Pop();
                var currentFullName = currentAssemblyToLoadDependencies.GetName().FullName;
                // Stops cycles and skips anything already loaded, so framework references already
                // in the domain are not reloaded.
                if (visited.Contains(currentFullName) || _alreadyLoadedAssemblies.ContainsKey(currentFullName)) continue;
                visited.Add(currentFullName);
                toLoad.Push(currentAssemblyToLoadDependencies);
                var references = currentAssemblyToLoadDependencies.GetReferencedAssemblies();
                // Pushing the references in reverse order makes them pop in their declared order.
                for (int i = references.Length - 1; i >= 0; i--)
                {
                    var metaAssemblyName = references[i].Name + ".dll";
                    var file = new FileInfo(Path.Combine(location ?? string.Empty, metaAssemblyName));
                    var dependentReflectionOnlyAssemebly = file.Exists ? Assembly.ReflectionOnlyLoadFrom(file.FullName) : FindAssembly(metaAssemblyName);
                    if (dependentReflectionOnlyAssemebly != null) toAnalyze.Push(dependentReflectionOnlyAssemebly);
                }
            }

            while (toLoad.Count > 0)
            {
                var assemblyPath = ((Assembly)toLoad.Pop()).Location;
                if (!string.IsNullOrEmpty(assemblyPath)) assembly = Assembly.LoadFrom(assemblyPath);
            }
            // Returns the last assembly loaded, which is the root that was requested, because it
            // was pushed to toLoad first.
            return assembly;
        }

        #endregion Event handler

        #region File, Directory and Assembly Handling

        private Assembly FindAssembly(string assemblyName)
        {
            foreach (var assemblySearchPath in _assemblySearchPathCollection)
            {
                var directoryInfo = new DirectoryInfo(assemblySearchPath);
                // Search paths are tried in order, and the first match, searched depth-first,
                // wins.
                var assembly = FindAssemblyRecursive(directoryInfo, assemblyName);
                if (assembly != null) return assembly;
            }
            return null;
        }

        /// <summary>
        /// Find a file in the current directory or in the next directory level
        /// otherwise using recursion.
        /// </summary>
        /// <param name="directoryInfo">Directory to search in.</param>
        /// <param name="assemblyName">Name of the assembly that should be searched.</param>
        /// <returns>
        /// The reflection-only loaded <see cref="Assembly"/> of the file that is searched.
        /// <c>null</c>, when there is no file with name of <paramref name="assemblyName"/> under the directory <paramref name="directoryInfo"/> in
        /// the directories hierarchy.
        /// </returns>
        private static Assembly FindAssemblyRecursive(DirectoryInfo directoryInfo, string assemblyName)
        {
            // File names are compared ignoring case, as on Windows, so "Foo.dll" finds "foo.dll" on Linux too.
            var checkedFile = Array.Find(directoryInfo.GetFiles(), f => string.Equals(f.Name, assemblyName, StringComparison.OrdinalIgnoreCase))
                ?? new FileInfo(Path.Combine(directoryInfo.FullName, assemblyName));
            // Looks in this directory before any subdirectory, so a file higher up the tree wins
            // over a deeper copy with the same name.
            if (checkedFile.Exists) return Assembly.ReflectionOnlyLoadFrom(checkedFile.FullName);

            // step down next directory level
            foreach (var nextDirectory in directoryInfo.GetDirectories())
            {
                var assembly = FindAssemblyRecursive(nextDirectory, assemblyName);
                if (assembly != null) return assembly;
            }
            // nor in this directory, neither any assemblies in the sub directories
            return null;
        }

        private Assembly RegisterAssembly(FileSystemInfo assemblyFile)
        {
            lock (_lock)
            {
                // Reads the identity without executing the file, so an assembly that is already
                // loaded is reused instead of being loaded a second time through LoadFrom.
                var assemblyName = Assembly.ReflectionOnlyLoadFrom(assemblyFile.FullName).GetName();
                return _alreadyLoadedAssemblies.ContainsKey(assemblyName.FullName) ? _alreadyLoadedAssemblies[assemblyName.FullName] : Assembly.LoadFrom(assemblyFile.FullName);
            }
        }

        /// <summary>
        /// Gets the file info and ensures that the given file is existing.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>The <see cref="FileInfo"/> object which references a file that exists.</returns>
        /// <exception cref="FileNotFoundException">Is thrown when file does not exist. </exception>
        private static FileInfo GetFileInfo(string fileName)
        {
            var fileInfo = new FileInfo(fileName);
            if (!fileInfo.Exists)
            {
                throw new FileNotFoundException(string.Format(CultureInfo.InvariantCulture, Resources.FileNotFoundException, fileName));
            }
            return fileInfo;
        }

        #endregion File, Directory and Assembly Handling

        #region Kernel and fragment registration

        /// <summary>
        /// Get or registers the kernel.
        /// </summary>
        /// <param name="kernelType">Type of the kernel.</param>
        /// <param name="kernelInterface">Interface of the kernel service that should be implemented by the kernel.</param>
        /// <returns>A kernel implementation.</returns>
        private object GetOrRegisterKernel(Type kernelType, Type kernelInterface)
        {
            // the realm has a check, if the kernelService has already been registered for that interface
            var realmTryGetMethod = _realmType.GetMethod(Resources.RealmTryGetKernel);
            var realmGenericTryGetMethod = realmTryGetMethod.MakeGenericMethod(kernelInterface);
            object kernelInstance = null;
            // parameters to the method are null as the kernel service will be put out
            var tryGetParameters = new[] { kernelInstance };
            if (!(bool)realmGenericTryGetMethod.Invoke(_realmInstance, tryGetParameters))
            {
                // creation of kernel instance as the kernel has not been registered yet.
                kernelInstance = Activator.CreateInstance(kernelType);
                var registerMethod = _realmType.GetMethod(Resources.RegisterKernel);
                var registerKernelGenericMethod = registerMethod.MakeGenericMethod(kernelInterface);
                registerKernelGenericMethod.Invoke(_realmInstance, new[] { kernelInstance });
                // now the kernel can be registered for a fragment
            }
            else
            {
                kernelInstance = tryGetParameters[0];
            }
            return kernelInstance;
        }

        /// <summary>
        /// Registers the fragments.
        /// </summary>
        /// <param name="kernelType">Type of the kernel.</param>
        /// <param name="kernelInstance">The kernel instance.</param>
        /// <param name="fragmentPath">The fragment path.</param>
        /// <param name="wildCard">The file name filter or wildcard.</param>
        /// <param name="coreAssembly">The core assembly.</param>
        private static void RegisterFragments(Type kernelType, object kernelInstance, string fragmentPath, string wildCard, Assembly coreAssembly)
        {
            // Kernels that expose RegisterFragments directly take the path and the wildcard;
            // otherwise registration goes through the config-reader service.
            var kernelRegisterFragments = kernelType.GetMethod(Resources.RegisterFragments);
            if (kernelRegisterFragments != null)
            {
                // generic kernel
                kernelRegisterFragments.Invoke(kernelInstance,
                    new object[] { fragmentPath, wildCard });
                return;
            }

            // must be nongeneric kernel
            RegisterFragmentsWithReflection(kernelType, kernelInstance, fragmentPath, wildCard, coreAssembly);
        }

        private static void RegisterFragmentsWithReflection(
            Type kernelType, object kernelInstance, string fragmentPath, string wildCard, Assembly coreAssembly)
        {
            // These types are looked up in the kernel's assembly, so that assembly must define the
            // config-reader and filter types.
            var configReaderType = coreAssembly.GetType(Resources.IConfigReader);
            var configReaderFilterType = coreAssembly.GetType(Resources.ConfigurationFileFilter);

            // get the file filter
            var wildcardProperty = configReaderFilterType.GetProperty(Resources.FileWildcardProperty);
            var configFilter = Activator.CreateInstance(configReaderFilterType);
            wildcardProperty.SetValue(configFilter, wildCard, null);

            // The empty Type array selects the parameterless GetService overload, which is then
            // closed over the config-reader type.
            var getServiceMethod = kernelType.GetMethod(Resources.GetService, new Type[0]);
            var m = getServiceMethod.MakeGenericMethod(new[] { configReaderType });
            var configReader = m.Invoke(kernelInstance, null);
            var registerFragmentsMethod = configReaderType.GetMethod(Resources.KernelRegisterFragments, new[] { typeof(string), configReaderFilterType });
            registerFragmentsMethod.Invoke(configReader, new[] { fragmentPath, configFilter });
        }

        #endregion Kernel and fragment registration
    }
}
