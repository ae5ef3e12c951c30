using System.Collections.Generic;

namespace Valvavel.Core.Bootstrapping
{
    /// <summary>
    /// This interface defines the methods that are used by the Bootstrapper.
    /// </summary>
    public interface IBootstrapper
    {
        /// <summary>
        /// Gets the fragment pathes. Makes it possible to alter the fragment pathes after initialization.
        /// </summary>
        /// <value>The fragment pathes. Key is the value for the wildcard and the value is the fragmentpath.</value>
        IDictionary<string, string> FragmentPathes {get;}

        /// <summary>
        /// Returns true, when the default fragment path has been defined.
        /// </summary>
        bool HasDefaultFragmentPath { get; }


        /// <summary>
        /// Gets or sets the default fragment path, which is used by default.
        /// </summary>
        /// <value>The default fragment path.</value>
        string DefaultFragmentPath { get; set; }

        /// <summary>
        /// Determines the default fragment path, which is based on the location of the executing assembly 
        /// (which is assumed to be the startup assembly).
        /// </summary>
        /// <param name="fragmentSubDirectory">Name of the fragment sub directory.</param>
        /// <returns>Joins the path of the executing assembly and the passed <paramref name="fragmentSubDirectory"/> name.</returns>
        string DetermineDefaultFragmentPath(string fragmentSubDirectory);

        /// <summary>
        /// Gets the assembly search path.
        /// </summary>
        IEnumerable<string> AssemblySearchPathCollection { get; }

        /// <summary>
        /// Initializes the current <see cref="IBootstrapper"/> instance.
        /// </summary>
        /// <param name="assemblySearchPathCollection">A collection of search paths that will be used to search for dependent assemblies.</param>
        /// <param name="environmentPathCollection">A set of additional path entries that will be appended to the environment's PATH variables.</param>
        /// <param name="kernelInfoCollection">A list of <see cref="IKernelInfo"/> which specifies all required kernels and their respective fragmentpathes.</param>
        /// <param name="realmPath">The realm path. Should not be null.</param>
        void Initialize(
            IEnumerable<string> assemblySearchPathCollection,
            IEnumerable<string> environmentPathCollection,
            IEnumerable<IKernelInfo> kernelInfoCollection,
            string realmPath);

        /// <summary>
        /// Initializes the AssemblySearchPath.
        /// </summary>
        /// <param name="assemblySearchPathCollection">A collection of search paths that will be used to search for dependent assemblies.</param>
        void InitializeSearchPath(IEnumerable<string> assemblySearchPathCollection);

        /// <summary>
        /// Initializes the environment.
        /// </summary>
        /// <param name="environmentPathCollection">A set of additional path entries that will be appended to the environment's PATH variables.</param>
        void InitializeEnvironment(IEnumerable<string> environmentPathCollection);

        /// <summary>
        /// Initializes the kernels and its fragements.
        /// </summary>
        /// <param name="kernelInfoCollection">A list of <see cref="IKernelInfo"/> which specifies all required kernels and their respective fragmentpathes.</param>
        /// <param name="realmPath">The realm path. Should not be null.</param>
        /// <exception cref="BootstrapperInitializationException">Is trhown when <see cref="Initialize"/> was already called.</exception> 
        void InitializeKernels(IEnumerable<IKernelInfo> kernelInfoCollection, string realmPath);

        /// <summary>
        /// Uses TRealm directly instead of loading it from a file; like the path overload, it can
        /// succeed only once.
        /// </summary>
        void InitializeKernels<TRealm>(IEnumerable<IKernelInfo> kernelInfoCollection) where TRealm : class;
   }
}
