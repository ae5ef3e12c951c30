namespace Valvavel.Core.Components.Fragments
{
    using Valvavel.Core.Components.Fragments.Config;

    /// <summary>
    /// Defines the interface for a resolver which is used to resolve assemblies.
    /// </summary>
    /// <example>
    /// 1. Resolving assembly by file name.
    /// 2. Resolving assembly by application base path.
    /// 3. Resolving assembly by library's provider (load using a online library center).
    /// </example>
    public interface IAssemblyLoader
    {
        /// <summary>
        /// Loads an assembly.
        /// </summary>
        /// <param name="asmInfo">The assembly information of the assembly that must be loaded.</param>
        /// <returns>The assembly field of the assembly info is filled when the loading succeeded.</returns>
        IAssemblyReference LoadAssembly(Assembly asmInfo);
    }
}
