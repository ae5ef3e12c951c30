using Valvavel.Core.Components.Facilities;
using Valvavel.Core.Components.Loader;
using Valvavel.Core.Components.Model;

using NLog;

namespace Valvavel.Core.Components.Fragments
{
    using VALVAVEL.Core.Diagnostics;

    using Tallatix.Components.Core;

    /// <summary>
	/// Implements a <see href="KernelFacility"/> that configures a <see href="IKernel"/>
	/// instance to support (a limited) dynamic loading of components. Dynamic loading
    /// has to be clearly specified .
	/// </summary>
    internal class DynamicFragmentsFacility : AbstractFacility
    {
        #region Fields

        /// <summary>
        /// Key under which the <see cref="IRegistry"/> is accessible.
        /// </summary>
        public const string RegistryKey = "DynamicFragments.Registry";
        /// <summary>
        /// Key under which the <see cref="IDynamicLoader"/> is accessible.
        /// </summary>
        public const string DynamicLoaderKey = "DynamicFragments.DynamicLoader";
        /// <summary>
        /// Key under which the <see cref="IConfigReader"/> is accessible.
        /// </summary>
        public const string ConfigReaderKey = "DynamicFragments.ConfigReader";

        #endregion


        #region Methods

        #region Protected

        /// <see cref="IFacility.Init"/>.
        protected override void Init()
		{
			// Add required components.
            this.Kernel.AddComponent(RegistryKey, typeof(IRegistry), typeof(Registry), LifestyleType.Singleton);
            // The loader has to be registered before it is fetched below and before the naming
            // subsystem is wrapped.
            this.Kernel.AddComponent(DynamicLoaderKey, typeof(IDynamicLoader), typeof(DynamicLoader), LifestyleType.Singleton);
            this.Kernel.AddComponent(ConfigReaderKey, typeof(IConfigReader), typeof(ConfigReader), LifestyleType.Singleton);

            // we must make every component starting from the root in the configuration file loadable
            // by default.
            var loader = this.Kernel[DynamicFragmentsFacility.DynamicLoaderKey] as DynamicLoader;
            // The existing naming subsystem is wrapped, not replaced, so lookups still reach it;
            // DynamicNamingSubsystem receives the loader to bring missing components online.
            var namingSubsystem = this.Kernel.GetSubSystem(SubSystemConstants.NamingKey) as INamingSubSystem;
            // Adding under the same NamingKey puts the wrapper in place of the original for later
            // lookups.
            this.Kernel.AddSubSystem(SubSystemConstants.NamingKey, new DynamicNamingSubsystem(namingSubsystem, loader));
        }
        #endregion

        #endregion
    }
}
