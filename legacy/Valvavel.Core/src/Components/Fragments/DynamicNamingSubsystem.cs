  using System;

  using Valvavel.Core.Components.SubSystems.Naming;
using System.Collections;

namespace Valvavel.Core.Components.Fragments
{
  /// <summary>
  /// The dynmaic naming subsystem adds keys and services exported by dynamically loaded fragments 
  /// to an existing naming subsystem.
  /// </summary>
  /// <remarks>
  /// Dynamic fragments may expose keys and services that are not known, when the container hierarchy 
  /// is built.
  /// </remarks>
  internal class DynamicNamingSubsystem : DefaultNamingSubSystem
  {
    /// <summary>
    /// Stores a reference to the loader we're invoking for "dynamic" component resolution.
    /// </summary>
    protected DynamicLoader m_Loader;

    /// <summary>
    /// Copies every key and service mapping of the given naming subsystem, so handlers registered
    /// before the fragments load stay reachable; the loader is kept for keys and services that
    /// appear only later.
    /// </summary>
    public DynamicNamingSubsystem(INamingSubSystem oldNamingSystem, DynamicLoader loader)
    {
      // The loader is checked first, but oldNamingSystem is dereferenced without a check below.
      if (loader == null)
      {
        throw new ArgumentNullException("Must have a reference to DynamicLoader");
      }
      this.m_Loader = loader;

      // Fill internal dictionaries with all mappings from parent container (that was constructed 
      // statically, so it has its entries immediately).
      foreach (DictionaryEntry keyMappings in oldNamingSystem.KeysByHandler())
      {
        // Add throws on a duplicate key, so the source mappings are expected to hold each key
        // once.
        this.Key2Handler.Add(keyMappings.Key, keyMappings.Value);
      }
      foreach (DictionaryEntry serviceMappings in oldNamingSystem.ServicesByHandler())
      {
        this.Service2Handler.Add(serviceMappings.Key, serviceMappings.Value);
      }
    }

    /// <summary>
    /// Determines whether the collection contains an element 
    /// with the specified key.
    /// </summary>
    /// <returns><c>true</c> if the collection 
    /// contains an element with the specified key; otherwise, <c>false</c>.
    /// </returns>
    /// <exception cref="ArgumentNullException">
    /// Key is <c>null</c>.</exception>
    /// <param name="key">The key to locate.</param>
    public override bool Contains(string key)
    {
      // A miss in the local mappings asks the loader to load a component for the key; the result
      // is true only if the loader reports success, and the loaded component is then expected to
      // be registered here.
      return base.Contains(key) ||
             m_Loader.LoadComponentByKernelKey(key);
    }

    /// <summary>
    /// Determines whether the collection contains an element 
    /// with the specified key.
    /// </summary>
    /// <returns><c>true</c> if the collection 
    /// contains an element with the specified key; otherwise, <c>false</c>.
    /// </returns>
    /// <param name="service">The key to locate.</param>
    public override bool Contains(Type service)
    {
      // A null service yields false rather than an exception, unlike the lookups below.
      if (service == null)
      {
        return false;
      }
      // The loader is asked by the type's full name, so only a failed local lookup triggers
      // loading.
      return base.Contains(service) ||
             m_Loader.LoadComponentByTypeName(service.FullName);
    }

    /// <summary>
    /// Adds a name-handler to the repository.
    /// </summary>
    /// <param name="key">The component key.</param>
    /// <param name="handler">The component's handler</param>
    public override void Register(string key, IHandler handler)
    {
      if (handler == null)
      {
        throw new ArgumentNullException("handler");
      }
      // add key2handler mapping
      base.Register(key, handler);

      // add service2handler mapping
      if (!Service2Handler.Contains(handler.ComponentModel.Implementation))
      {
        // Only the first handler registered for an implementation type becomes its service
        // mapping; later ones with the same type keep only their key mapping.
        this[handler.ComponentModel.Implementation] = handler;
      }
    }

    /// <summary>
    /// Registers an additional service type (exposed service) with the specified <see cref="IHandler"/>.
    /// </summary>
    /// <param name="handler">The handler.</param>
    /// <param name="serviceType">Type of the service.</param>
    internal void RegisterAdditionalService(IHandler handler, Type serviceType)
    {
      // Service registration is one to many, since we can register
      // a handler for many services (like alias-ing)

      // Also, lazy initialization of handlers could mean that
      // we have a service without a default handler, so add it
      if (!Service2Handler.Contains(serviceType))
      {
        // The first handler registered for a service wins; later handlers for the same service are
        // not mapped.
        this[serviceType] = handler;
      }
    }

    /// <summary>
    /// Gets the handler registered by its name.
    /// </summary>
    /// <remarks>
    /// If no component has been registered with that name, returns <c>null</c>.
    /// </remarks>
    /// <param name="key">Name of the component to locate.</param>
    /// <returns>The handler instance. Returns null if not found.</returns>
    public override IHandler GetHandler(string key)
    {
      // Goes through Contains so a missing key can be loaded on demand before the lookup.
      if (!this.Contains(key))
      {
        return null;
      }

      return base.GetHandler(key);
    }

    /// <summary>
    /// Gets an array of <see cref="IHandler"/> instances that
    /// supports the specified service.
    /// </summary>
    /// <param name="service"></param>
    /// <returns></returns>
    public override IHandler[] GetHandlers(Type service)
    {
      if (service == null)
      {
        throw new ArgumentNullException("service");
      }

      // Contains may load a component for the service; if it still is not known, an empty array is
      // returned instead of null.
      if (!Contains(service))
      {
        return new IHandler[0];
      }

      return base.GetHandlers(service);
    }

    /// <summary>
    /// Gets the <see cref="IHandler"/> instance that
    /// supports the specified service. If not, will return null (no exception).
    /// </summary>
    /// <param name="service"></param>
    /// <returns>
    /// Return of null (no exception) if a handler for the requested service is not found
    /// </returns>
    public override IHandler GetHandler(Type service)
    {
      if (service == null)
      {
        throw new ArgumentNullException("service");
      }

      // Contains may load the component first; null is returned, not an exception, when nothing
      // can be found or loaded.
      if (!Contains(service))
      {
        return null;
      }

      return base.GetHandler(service);
    }
  }
}
