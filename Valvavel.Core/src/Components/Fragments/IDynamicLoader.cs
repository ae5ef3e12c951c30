namespace Valvavel.Core.Components.Fragments
{
    using Valvavel.Core.Components.Fragments.Config;

    /// <summary>
    /// Defines an interface for dynamically loading fragments.
    /// </summary>
    public interface IDynamicLoader
    {
        /// <summary>
        /// Signalizes the dynamic loader that a fragment is available.
        /// </summary>
        /// <param name="component">The available component.</param>
        void RegisterAvailableComponent(Component component);

        /// <summary>
        /// Loads a component by its kernel key.
        /// </summary>
        /// <param name="key">The component's kernel key.</param>
        /// <returns><c>True</c> on success, <c>false</c> otherwise.</returns>
        bool LoadComponentByKernelKey(string key);

        /// <summary>
        /// Loads a component by its type name.
        /// </summary>
        /// <param name="typeName">Name of the type.</param>
        /// <returns><c>True</c> on success, <c>false</c> otherwise.</returns>
        bool LoadComponentByTypeName(string typeName);
    }
}
