using Castle.Core;
using Castle.MicroKernel;
using Valvavel.Core.Common;
using Valvavel.Core.Components;

namespace Valvavel.Core.Persistence.Runtime
{
    /// <summary>
    ///     Container/locator for the components used by the MappingEngine.
    /// </summary>
    /// <remarks>
    ///     <para>
    ///         This class wraps a simple Castle Windsor container.
    ///     </para>
    ///     <para>
    ///         The purpose of this class is to wrap all aspects of container
    ///         initialization and configuration and provide service location
    ///         primitives only. Consumers and clients of the MappingEngine
    ///         do not need to and should not concern themselves with all the
    ///         specifics of container configuration.
    ///     </para>
    /// </remarks>
    public class PersistenceKernel
    {
        /// <summary>
        /// The single instance builds and configures its container when the type is first used.
        /// </summary>
        private static readonly PersistenceKernel _singleton = new PersistenceKernel();

        private readonly Kernel _kernel;

        private PersistenceKernel()
        {
            _kernel = CreateKernel();
            InitKernel();
        }

        /// <summary>
        ///     Singleton instance.
        /// </summary>
        /// <remarks>
        ///     Clients can use this reference to directly get a reference
        ///     to the kernel.
        /// </remarks>
        public static PersistenceKernel Instance
        {
            get { return _singleton; }
        }

        /// <summary>
        ///     Retrieves a service from the container.
        /// </summary>
        /// <typeparam name="T">
        ///     The type of the service. This can either be the concrete type
        ///     or an abstract base type/interface.
        /// </typeparam>
        /// <returns>An initialized instance of the service.</returns>
        public T GetService<T>() where T : class
        {
            // Resolves from this kernel; services are those registered in InitKernel.
            return _kernel.Resolve<T>();
        }

        /// <summary>
        /// Every factory and manager is registered as a singleton under its class name, so
        /// resolving an interface always returns the same instance.
        /// </summary>
        private void InitKernel()
        {
            _kernel.AddComponent(typeof(EntityManagerFactory).Name,
                new[] {typeof(IEntityManagerFactory)},
                typeof(EntityManagerFactory),
                LifestyleType.Singleton);
            _kernel.AddComponent(typeof(QueryEntityManagerFactory).Name,
                new[] {typeof(IQueryEntityManagerFactory)},
                typeof(QueryEntityManagerFactory),
                LifestyleType.Singleton);
            _kernel.AddComponent(typeof(GenericQueryEntityManagerFactory).Name,
                new[] {typeof(IGenericQueryEntityManagerFactory)},
                typeof(GenericQueryEntityManagerFactory),
                LifestyleType.Singleton);
            _kernel.AddComponent(typeof(ActionManagerFactory).Name,
                new[] {typeof(IActionManagerFactory)},
                typeof(ActionManagerFactory),
                LifestyleType.Singleton);
            _kernel.AddComponent(typeof(EntityContextManager).Name,
                new[] {typeof(IContextManager)},
                typeof(EntityContextManager),
                LifestyleType.Singleton);
            _kernel.AddComponent(typeof(InProcessLockManager).Name,
                new[] {typeof(ILockManager)},
                typeof(InProcessLockManager),
                LifestyleType.Singleton);
            _kernel.AddComponent(typeof(TypeConverterManager).Name,
                new[] {typeof(ITypeConverterManager)},
                typeof(TypeConverterManager),
                LifestyleType.Singleton);
        }

        private Kernel CreateKernel()
        {
            // When the default realm already holds a kernel, it becomes the parent, but its
            // registrations are not inherited; otherwise a standalone kernel is created.
            var componentRegister = Realm.Default.TryGetKernel<IKernel>(out var parentKernel)
                ? new Kernel(parentKernel, InheritanceType.DoNotInheritAllRegistrations)
                : new Kernel();
            return componentRegister;
        }
    }
}
