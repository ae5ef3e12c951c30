using System;

namespace Valvavel.Core.Common.VirtualFileSystem
{
    /// <summary>
    /// Sets the default namespace to specified attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = false)]
    public sealed class DefaultNamespaceAttribute : Attribute
    {
        /// <summary>
        /// The default namespace.
        /// </summary>
        private readonly string _defaultNamespace;

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultNamespaceAttribute"/> class.
        /// </summary>
        /// <param name="defaultNamespace">The default namespace.</param>
        public DefaultNamespaceAttribute(string defaultNamespace)
        {
            // Null is stored as it is. AssemblyFolder rejects a null or empty namespace later.
            _defaultNamespace = defaultNamespace;
        }

        /// <summary>
        /// Gets the default namespace.
        /// </summary>
        /// <value>The default namespace.</value>
        public string DefaultNamespace
        {
            get
            {
                return _defaultNamespace;
            }
        }
    }
}
