namespace Valvavel.Core.Common
{
    using System.Collections.Generic;
    using Valvavel.Core.Components.Fragments.Config;
    using Valvavel.Core.Common;

    /// <summary>
    /// Defines the interface for the central Registry instance of the
    /// Kernel. It serves as one central instance for the management of
    /// namespaces (mappings), extension points, extensions and fragments.
    /// </summary>
    public interface IRegistry
    {
        /// <summary>
        /// Gets the namespaces of the registry (Namespace Mappings).
        /// </summary>
        ICollection<Namespace> NamespaceMappings
        {
            get;
        }

        /// <summary>
        /// Gets the extension points of the registry.
        /// </summary>
        ICollection<ExtensionPoint> ExtensionPoints
        {
            get;
        }

        /// <summary>
        /// Gets the registered fragments of the registry.
        /// </summary>
        ICollection<FragmentDescription> Fragments
        {
            // Namespace mappings, extension points and fragments are each kept as their own
            // collection.
            get; 
        }

        /// <summary>
        /// Adds a namespace mapping to the registry.
        /// The namespace mapping helps to shorten long type names
        /// when instantiating components. An example is:
        /// <code>
        /// AddNamespaceMapping(new Namespace
        ///    {
        ///        Alias = "my",
        ///        Reference = "MyCompany.SuperSecretCode.MyComponent"
        ///    }));
        /// </code>
        /// After declaring it the component instance can be created like
        /// <code>
        /// IMyComponent component = AtomKernel.Instance.GetService&lt;IMyComponent&gt;("my");
        /// </code>
        /// The long namespace was shortened to "my".
        /// </summary>
        /// <param name="nameSpace">The namespace object.</param>
        void AddNamespaceMapping(Namespace nameSpace);

        /// <summary>
        /// Adds an extension to the registry.
        /// </summary>
        /// <param name="extension">The extension.</param>
        void AddExtension(Extension extension);

        /// <summary>
        /// Adds an extension point to the registry.
        /// </summary>
        /// <param name="ep">The extension point.</param>
        void AddExtensionPoint(ExtensionPoint ep);

        /// <summary>
        /// Registers a fragment within the registry.
        /// </summary>
        /// <param name="fragment">The fragment to register.</param>
        void AddFragment(FragmentDescription fragment);

        /// <summary>
        /// Finds a namespace mapping by its alias.
        /// </summary>
        /// <param name="nameSpace">The searched mapping alias.</param>
        /// <returns>The found namespace mapping.</returns>
        Namespace GetNamespaceMapping(string nameSpace);

        /// <summary>
        /// Gets the extension point with the given id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>The extension point.</returns>
        ExtensionPoint GetExtensionPoint(string id);
    }
}
