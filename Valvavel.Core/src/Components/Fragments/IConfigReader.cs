namespace Valvavel.Core.Components.Fragments
{
    /// <summary>
    /// Defines an interface which is used to read the configuration of registered fragments.
    /// </summary>
    /// <example>
    /// 1. Reading fragment configurations from file system.
    /// 2. Reading fragment configurations from databases.
    /// </example>
    public interface IConfigReader
    {
        /// <summary>
        /// Reads the configurations of all fragments from a directory using all files.
        /// </summary>
        /// <param name="dirName">The directory name including its path.</param>
        /// <returns>The number of registered fragments.</returns>
        int RegisterFragments(string dirName);

        /// <summary>
        /// Reads the configuration of a fragment based on a directory location using a file-search pattern.
        /// </summary>
        /// <param name="dirName">Name of the directory to search for.</param>
        /// <param name="filter">The file-search pattern.</param>
        /// <returns>The number of registered fragments.</returns>
        int RegisterFragments(string dirName, ConfigurationFileFilter filter);

        /// <summary>
        /// Reads the configuration of a fragment based on a file name. The file name must include the path.
        /// </summary>
        /// <param name="fileName">Name of the fragment configuration file.</param>
        void RegisterFragment(string fileName);
    }
}
