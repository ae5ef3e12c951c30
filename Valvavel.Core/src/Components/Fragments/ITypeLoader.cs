namespace Valvavel.Core.Components.Fragments
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    /// <summary>
    /// Defines an interface for type loading.
    /// </summary>
    /// <description>
    /// The <code>TypeLoader</code> iterates over assemblies and find specific types.
    /// Existing default namespaces within the specified assemblies are used
    /// in order to shorten parameters.
    /// </description>
    /// <example>
    /// Example: Given a namespace "Company.Project.Module" shortens the specified type to "ITypeToFind",
    /// then the assembly will iterate over its existing default namespaces in order to find ITypeToFind.
    /// An existing default namespace within an assembly could be "Company.Project.Module".
    /// Now the ITypeLoader is able to combine "Company.Project.Module" + ITypeToFind = Company.Project.Module.ITypeToFind
    /// and tries to get the type from the assembly.
    /// </example>
    public interface ITypeLoader
    {
        /// <summary>
        /// Resolves an full type name into a <code>Type</code> instance.
        /// </summary>
        /// <param name="typeName">The full name including namespace of the type to resolve.</param>
        /// <param name="asmRefs">The assembly references to search for the type.</param>
        /// <returns>The resolved type.</returns>
        Type ResolveType(string typeName, IEnumerable<IAssemblyReference> asmRefs);
    }
}
