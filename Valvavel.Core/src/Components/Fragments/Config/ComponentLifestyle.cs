namespace Valvavel.Core.Components.Fragments.Config
{
    /// <summary>
    /// Defines known component lifestyles.
    /// </summary>
    public enum ComponentLifestyle
    {
        /// <summary>
        /// The component is instantiated once at the first call.
        /// The instance is retained during the lifetime of the kernel
        /// and returned each time a new instance is requested.
        /// </summary>
        Singleton,

        /// <summary>
        /// Instantiates new component instance for each thread and
        /// reuses it in the threads lifetime.
        /// </summary>
        PerThread,

        /// <summary>
        /// Each time a component is requested a new instance is created.
        /// </summary>
        Transient,

        /// <summary>
        /// Identifies a pooled lifestyle.
        /// </summary>
        Pooled
    }
}
