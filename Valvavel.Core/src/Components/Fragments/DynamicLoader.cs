/*
 * Loads configured components into a Castle Windsor kernel only when something asks for them.
 * RegisterAvailableComponent indexes each Config.Component by kernel key, by type name and by
 * every service name it exposes, and loads nothing at that point. The constructor hooks the kernel
 * so that unsatisfied dependencies can call back into LoadComponentByKernelKey or
 * LoadComponentByTypeName. LoadComponent loads the fragment's dependencies first and then rebuilds
 * the scheme-to-loader maps from the registry. It then resolves the class and service types
 * through scheme-specific or default loaders and registers the result as a fallback component. The
 * nested DefaultLoader tries a fixed sequence of file locations and .NET load calls until one of
 * them yields an assembly.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using System.Collections;
using System.Globalization;
using Castle.MicroKernel;
using Castle.Core;
using Castle.MicroKernel.Registration;
using VALVAVEL.Core.Diagnostics;
using LoggingV4 = VALVAVEL.Core.Diagnostics.LoggingV4;
using System.Reflection;
using Valvavel.Core.Common.ComponentActivator;
using Valvavel.Core.Common.Dynamics;
using Castle.MicroKernel.Resolvers;
using Valvavel.Core.Bootstrapping;
using Castle.MicroKernel.SubSystems.Naming;


namespace Valvavel.Core.Components.Fragments
{
    #region DynamicLoader, TypeLoader and AssemblyLoader



    /// <summary>
    /// Handles dynamic loading of components "on demand"
    /// Enhands the built-in Windsor Container to automatically register components that the container
    /// should be able to resolve. The DynamicLoader integrates with the built-in DHF and subresolver 
    /// to attempt to load components if another component or top level resolve request cannot be
    /// satisfied at the time.
    /// </summary>
    public class DynamicLoader : IDynamicLoader
    {
        #region Fields

        /// <summary>
        /// The IKernel to handle loaded component
        /// </summary>
        private IKernel _kernel;

        /// <summary>
        /// Gets the kernel reference.
        /// </summary>
        /// <value>The kernel ref.</value>
        protected IKernel KernelRef { get { return _kernel; } }

        /// <summary>
        /// Collection of components available on-demand by kernelKey
        /// </summary>
        private Dictionary<string, Config.Component> _availableComponentsByKernelKey = new Dictionary<string, Config.Component>();

        /// <summary>
        /// Collection of components available on-demand by type name
        /// </summary>
        private Dictionary<string, Config.Component> _availableComponentsByTypeName = new Dictionary<string, Config.Component>();

        /// <summary>
        /// Collection of components available on-demand by service names exported by components
        /// </summary>
        private Dictionary<string, ICollection<Config.Component>> _availableComponentsByServiceName = new Dictionary<string, ICollection<Config.Component>>();

        /// <summary>
        /// Maps an assembly name scheme, the text before '|', to the kernel key of the
        /// IAssemblyLoader that handles it. UpdateSchemaMaps rebuilds it on every LoadComponent
        /// call, so it is empty until the first load.
        /// </summary>
        private Dictionary<string, string> _schemeAsmLoaderMap = new Dictionary<string, string>();

        /// <summary>
        /// Same as the assembly map, but it holds ITypeLoader kernel keys and is keyed by the
        /// scheme prefix of type names such as "scheme|Namespace.Type".
        /// </summary>
        private Dictionary<string, string> _schemeTypeLoaderMap = new Dictionary<string, string>();

        /// <summary>
        /// Preload assembly and type loaders instances. We may need them before the 
        /// IKernel has finished resolving stuff
        /// </summary>
        private DefaultLoader _defaultLoader = new DefaultLoader();

        #endregion
        #region Ctor
        /// <summary>
        /// Create a new DynamicLoader and enhance the passed kernel to automatically pull in components when needed
        /// </summary>
        /// <param name="kernel">The IKernel instance to enhance with dynamic loading capability</param>
        public DynamicLoader(IKernel kernel)
        {
            // Stored first because every load path, including UpdateSchemaMaps and the final
            // registration, resolves and registers through this kernel.
            _kernel = kernel;

            // The dynamic handler factory needs the kernel's internal interface. A kernel that
            // does not implement IKernelInternal is rejected before any hook is installed.
            IKernelInternal internalKernel = kernel as IKernelInternal;
            if (internalKernel == null)
                throw new Exception(kernel.GetType().Name + " canot be cast to IKernelInternal");

            // The factory raises DependencyUnsatisfied with the keys and types it could not
            // satisfy. The handler below tries to load them on demand.
            DynamicHandlerFactory dhf = new DynamicHandlerFactory(internalKernel);
            dhf.DependencyUnsatisfied += new DependencyUnsatisfiedDelegate(DHFactoryDependencyUnsatisfied);

            // Only the project's own Kernel type exposes a settable HandlerFactory. For other
            // kernels the factory is created and subscribed but not assigned here.
            Common.Kernel valvavelKernel = kernel as Common.Kernel;
            if (valvavelKernel != null)
                valvavelKernel.HandlerFactory = dhf;

            // Adds a sub-resolver and a lazy component loader, each built around this
            // DynamicLoader, to the kernel. The lazy loader is registered as a ready-made
            // instance, so no on-demand lookup is needed to obtain it.
            kernel.Resolver.AddSubResolver(new DynamicSubResolver(this));
            kernel.Register(Component.For<ILazyComponentLoader>().Instance(new LazyDynamiclLoader(this)));
        }

        #endregion
        #region DHF and Naming

        /// <summary>
        /// Handler for the DHF unsatisfied event
        /// </summary>
        /// <param name="keys">The failed kernel keys for resolution</param>
        /// <param name="types">The failed types for resolution</param>
        /// <param name="error"></param>
        protected void DHFactoryDependencyUnsatisfied(string[] keys, Type[] types, ref bool error)
        {
            // Keys are tried first, then types. Each load's boolean result is ignored and the
            // error flag is never assigned, so the factory keeps its own decision about whether
            // resolution failed.
            if (keys != null)
            {
                foreach (string key in keys)
                {
                    LoadComponentByKernelKey(key);
                }
            }

            if (types != null)
            {
                foreach (Type t in types)
                {
                    // Types are looked up by FullName in the service-name map, which also holds
                    // every component's own type name.
                    LoadComponentByTypeName(t.FullName);
                }
            }
        }

        #endregion
        #region Registration

        /// <summary>
        /// Makes a component available for later loading without touching any assembly. The name
        /// must be unique; a duplicate throws and reports the file that registered the first one.
        /// Type and service names are not checked: a later component with the same Type replaces
        /// the entry in the type-name map, while the service map keeps every component in
        /// registration order.
        /// </summary>
        public void RegisterAvailableComponent(Config.Component component)
        {
            if (component == null)
                throw new ArgumentNullException("component");

            if (_availableComponentsByKernelKey.ContainsKey(component.Name))
            {
                Config.Component comp = _availableComponentsByKernelKey[component.Name];
                throw new ArgumentException("A component with the name '" + component.Name + "' already exists in '" + comp.ContainingFragment.DescriptionFileUrl + "'.", "component");
            }

            LoggingV4.Log<DynamicLoader>.Debug("Registering on-demand component '{0}' with type: '{1}' from '{2}'",
                component.Name, component.Type, component.ContainingFragment.DescriptionFileUrl);

            _availableComponentsByKernelKey[component.Name] = component;
            _availableComponentsByTypeName[component.Type] = component;

            // register by TYPE name
            RegisterService(component.Type, component);

            // Example: a component of type A.Impl that exposes A.IService ends up in the service
            // map under both "A.Impl" and "A.IService".
            if (component.ExposedServices != null)
            {
                foreach (string svcName in component.ExposedServices)
                {
                    RegisterService(svcName, component);
                }
            }
        }

        /// <summary>
        /// Appends to the list for serviceName and creates the list on first use. The same
        /// component can land in a list twice if it lists its own type name as an exposed service.
        /// </summary>
        private void RegisterService(string serviceName, Config.Component cai)
        {
            ICollection<Config.Component> services = null;
            if (_availableComponentsByServiceName.TryGetValue(serviceName, out services) == false)
            {
                _availableComponentsByServiceName[serviceName] = services = new List<Config.Component>();
            }

            LoggingV4.Log<DynamicLoader>.Debug("Registering on-demand service '{0}' implemented in component '{1}'", serviceName, cai.Name);

            services.Add(cai);
        }
        #endregion
        #region Load

        /// <summary>
        /// Attemtps to load a component by registered kernel key
        /// </summary>
        /// <param name="key">The kenel key</param>
        /// <returns>TRUE if component is loaded, otherwise FALSE</returns>
        public bool LoadComponentByKernelKey(string key)
        {
            // An unknown key returns false without logging, so callers treat it as simply absent.
            // A known component that is already loaded returns true without loading again.
            Config.Component cai = null;
            if (_availableComponentsByKernelKey.TryGetValue(key, out cai))
            {
                if (cai.Loaded) return true;
                return LoadComponent(cai);

            }
            return false;
        }


        /// <summary>
        /// Finds the configuration for a type. It first looks for a kernel key equal to the type's
        /// full name, then takes the first not-yet-loaded component among those exposing that
        /// service name. Loaded candidates are skipped, so null comes back both when nothing
        /// matches and when every candidate is already loaded.
        /// </summary>
        internal Config.Component Get(Type t)
        {
            Config.Component cai = null;
            if (_availableComponentsByKernelKey.TryGetValue(t.FullName, out cai))
            {
                return cai;
            }

            LoggingV4.Log<DynamicLoader>.Debug("Get on available components for '{0}' not found", t.FullName);

            ICollection<Config.Component> l;
            if (_availableComponentsByServiceName.TryGetValue(t.FullName, out l))
            {
                LoggingV4.Log<DynamicLoader>.Debug("Get available services for '{0}' found'{1}' components", t.FullName, l.Count);

                // Go through component candidates for this service
                // We must implement each service exposed by this component, not just the
                // service that was requested. It is currently implemented under the behavior
                // expecting the extended services to be implemented by the same type/class
                // that implements the component - or at least correctly cast as all supported services
                foreach (Config.Component c in l)
                {
                    if (c.Loaded == false) 
                        return c;
                }
            }

            return null;
        }

        /// <summary>
        /// Attempts to load a component by registered kernel key
        /// </summary>
        /// <param name="typeName">TypeName of a type defined in a registered component</param>
        /// <returns>TRUE if component is loaded, otherwise FALSE</returns>
        public bool LoadComponentByTypeName(string typeName)
        {
            // Tries candidates in registration order and stops at the first one that is already
            // loaded or loads. LoadComponent either returns true or throws, so the first
            // not-yet-loaded candidate decides the outcome.
            ICollection<Config.Component> comps = null;
            if (_availableComponentsByServiceName.TryGetValue(typeName, out comps) &&
                comps != null)
            {
                foreach (Config.Component cai in comps)
                {
                    // If it is already loaded, we're happy. Load process will resolve decendents recursively
                    if (cai.Loaded ||
                        LoadComponent(cai))
                        return true;
                }
                return false;
            }
            return false;
        }


        /// <summary>
        /// Loads a component and its fragment's dependencies. Dependencies are loaded depth first,
        /// before this component's types are resolved; their results are ignored and their
        /// exceptions propagate.
        /// </summary>
        protected bool LoadComponent(Config.Component cai)
        {
            LoggingV4.Log<DefaultLoader>.Trace("LoadComponent '{0}' ", cai.Name);

            // Resolve and load dependencies in the fragment
            foreach (Config.Component comp in cai.ContainingFragment.Dependencies)
                if (comp.Loaded == false)
                    LoadComponent(comp);


            // Rebuilt after the dependencies load and before any loader lookup, so this load uses
            // the registry's current loader extensions.
            UpdateSchemaMaps();

            // Scan through the fragment's assemblies and load them. Automatically register their components
            // that are in the registry
            (Type ctype, Type stype) = GetTypes(cai);

            // Loaded is set after type resolution but before registration. If GetTypes throws, the
            // component stays unloaded and can be retried. If Register throws, the component
            // already counts as loaded.
            cai.Loaded = true;

            IRegistration r = GetRegistration(cai, ctype, stype);
            if (r != null)
                _kernel.Register(r);

            return true;
        }

        /// <summary>
        /// Gets an assembly reference for each assembly of the fragment, then resolves the class
        /// and the first exposed service through the scheme-selected type loader. Only the first
        /// entry of ExposedServices sets the registered service; with none, the class is its own
        /// service. Throws KernelException when the class is not found or does not implement that
        /// service.
        /// </summary>
        internal (Type classType, Type serviceType) GetTypes(Config.Component cai)
        {
            // Get assembly references from the scheme loaders
            List<IAssemblyReference> asmRefs = new List<IAssemblyReference>();
            foreach (Config.Assembly a in cai.ContainingFragment.Assemblies)
            {
                IAssemblyReference asmRef = GetAssemblyRefFromLoader(a);
                // Loaders that return null are skipped, so the list can be shorter than the
                // fragment's assembly list or empty.
                if (asmRef != null)
                    asmRefs.Add(asmRef);
            }

            Type classType = ResolveTypeFromLoader(cai.Type, asmRefs);

            if (classType == null)
            {
                string msg = string.Format(
                    CultureInfo.InvariantCulture,
                    "Class {2} from component '{0}' in file '{1}' cannot be found.", cai.Name,
                    cai.ContainingFragment.DescriptionFileUrl, cai.Type);

                // An empty list means no reference was obtained for any assembly. The hint covers
                // the case where the fragment lists none.
                if (asmRefs.Count == 0)
                {
                    msg += " Possible reason: No assemblies were specified in the configuration!";
                }
                throw new KernelException(msg);
            }

            Type targetServiceType;
            if (cai.ExposedServices.Count == 0)
                targetServiceType = classType;
            else
                targetServiceType = ResolveTypeFromLoader(cai.ExposedServices[0], asmRefs);

            if (!targetServiceType.IsAssignableFrom(classType))
                throw new KernelException(
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "The configuration for component '{0}' in file '{1}' contains a service named '{2}' which the specified type '{3}' does not actually implement! Did you mean a different type or interface?",
                        cai.Name, cai.ContainingFragment.DescriptionFileUrl, targetServiceType.FullName, classType.FullName));

            return (classType, targetServiceType);
        }

        /// <summary>
        /// Maps the configured lifestyle to Castle's LifestyleType, then builds a registration for
        /// both the service and class types, named after the component. The registration carries
        /// the description file URL as an extended property and is marked IsFallback, so any other
        /// non-fallback registration for the same service is preferred.
        /// </summary>
        internal static IRegistration GetRegistration(Config.Component cai, Type classType, Type serviceType)
        {
            IRegistration registration;

            // Determine type of lifestyle
            LifestyleType lifestyle;
            // Only these four configured lifestyles are accepted; any other value throws before a
            // registration is built.
            switch (cai.Lifestyle)
            {
                case Config.ComponentLifestyle.PerThread:
                    lifestyle = LifestyleType.Thread;
                    break;

                case Config.ComponentLifestyle.Pooled:
                    lifestyle = LifestyleType.Pooled;
                    break;

                case Config.ComponentLifestyle.Transient:
                    lifestyle = LifestyleType.Transient;
                    break;

                case Config.ComponentLifestyle.Singleton:
                    lifestyle = LifestyleType.Singleton;
                    break;

                default:
                    throw new NotSupportedException("Lifestyle + " + cai.Lifestyle.ToString() + " not supported");
            }
            // Each registration carries its fragment's description file URL, so a handler's
            // extended properties show which file defined the component.
            Property[] properties = { new Property("DescriptionFileUrl", cai.ContainingFragment.DescriptionFileUrl) };

            LoggingV4.Log<DefaultLoader>.Debug("LoadComponent Register For('{0}','{1}') Named '{2}'", serviceType.FullName, classType.FullName, cai.Name);

            switch (lifestyle)
            {
                case LifestyleType.Singleton:
                    registration = Castle.MicroKernel.Registration.Component.For(serviceType, classType)
                        .Named(cai.Name).ImplementedBy(classType).LifestyleSingleton()
                        .ExtendedProperties(properties).IsFallback();
                    break;
                case LifestyleType.Thread:
                    registration = Castle.MicroKernel.Registration.Component.For(serviceType, classType)
                        .Named(cai.Name).ImplementedBy(classType).LifestylePerThread()
                        .ExtendedProperties(properties).IsFallback();
                    break;
                case LifestyleType.Pooled:
                    registration =
                        Castle.MicroKernel.Registration.Component.For(serviceType, classType)
                            .Named(cai.Name).ImplementedBy(classType).LifestylePooled().ExtendedProperties(
                                properties).IsFallback();
                    break;
                case LifestyleType.Transient:
                    registration = Castle.MicroKernel.Registration.Component.For(serviceType, classType)
                        .Named(cai.Name).ImplementedBy(classType).LifestyleTransient()
                        .ExtendedProperties(properties).IsFallback();
                    break;
                default:
                    registration = Castle.MicroKernel.Registration.Component.For(serviceType, classType)
                        .Named(cai.Name).ImplementedBy(classType).ExtendedProperties(properties).IsFallback();
                    break;


            }

            // COM classes get LegacyComponmentActivator instead of the default activator. The cast
            // relies on Component.For(Type, Type) building a ComponentRegistration<object>.
            if (classType.IsCOMObject)
            {
                LoggingV4.Log<DefaultLoader>.Debug("LoadComponent Use LegacyComponmentActivator for ComBject '{0}'", classType.FullName);
                registration = ((ComponentRegistration<object>)registration).Activator<LegacyComponmentActivator>();
            }

            return registration;
        }

        /// <summary>
        /// Picks the assembly loader from the scheme prefix of the configured name. Example:
        /// "x|Lib.dll" uses the loader whose Scheme is "x". A plain "Lib.dll" uses scheme "", which
        /// an extension with an empty Scheme can claim; otherwise DefaultLoader handles it. The
        /// whole configured name, prefix included, is passed on to the loader.
        /// </summary>
        private IAssemblyReference GetAssemblyRefFromLoader(Config.Assembly asmConfig)
        {
            string[] parts = asmConfig.Name.Split('|');
            string scheme;
            if (parts.Length == 1)
                scheme = string.Empty;
            else
                scheme = parts[0];


            IAssemblyLoader asmResolver;
            string loaderId;
            if (_schemeAsmLoaderMap.TryGetValue(scheme, out loaderId))
            {
                // The configured implementor name is the kernel key of the IAssemblyLoader that
                // handles this scheme.
                asmResolver = _kernel.Resolve<IAssemblyLoader>(loaderId);

                LoggingV4.Log<DefaultLoader>.Trace("Using '{0}' as assembly loader for scheme '{1}'",
                    asmResolver.GetType().FullName, scheme);
            }
            else
            {
                LoggingV4.Log<DynamicLoader>.Warn("Could not find loader for scheme {0}, reverting to default loader", scheme);
                asmResolver = _defaultLoader;
            }

            return asmResolver.LoadAssembly(asmConfig);
        }


        private Type ResolveTypeFromLoader(string typeName, List<IAssemblyReference> asmRefs)
        {
            // Only the second segment is kept as the type name, so for "s|A.B|C" the type searched
            // is "A.B". Unlike the assembly path, an unmapped scheme falls back to DefaultLoader
            // without a warning.
            string[] parts = typeName.Split('|');
            string scheme, typename;
            if (parts.Length == 1)
            {
                scheme = string.Empty;
                typename = parts[0];
            }
            else
            {
                scheme = parts[0];
                typename = parts[1];
            }

            ITypeLoader typeResolver;
            string loaderId;
            if (_schemeTypeLoaderMap.TryGetValue(scheme, out loaderId))
                typeResolver = _kernel.Resolve<ITypeLoader>(loaderId);
            else
                typeResolver = _defaultLoader;

            // DefaultLoader searches the referenced assemblies first and then the whole AppDomain.
            return typeResolver.ResolveType(typename, asmRefs);
        }
        #endregion


        /// <summary>
        /// Make sure that the IAssemblyLoader collection reflects what is registered in the system
        /// </summary>
        private void UpdateSchemaMaps()
        {
            // Rebuilds both scheme maps from the registry's AssemblyLoader and TypeLoader
            // extension points. Each extender must supply a Scheme and a non-empty Implementor,
            // which is later resolved from the kernel as the loader.
            Common.IRegistry registry = _kernel.Resolve<Common.IRegistry>();

            Config.ExtensionPoint ep = registry.GetExtensionPoint("Valvavel.Core.Components.Fragments.DynamicLoader.AssemblyLoader");

            Config.ExtensionPoint tp = registry.GetExtensionPoint("Valvavel.Core.Components.Fragments.DynamicLoader.TypeLoader");

            // The maps are cleared before the null check. If either extension point is missing,
            // both maps stay empty and every scheme falls back to DefaultLoader.
            _schemeAsmLoaderMap.Clear();
            _schemeTypeLoaderMap.Clear();

            if (ep == null ||
                tp == null)
                return;

            foreach (Config.Extension ex in ep.Extenders)
            {
                // A null Scheme is rejected, but an empty string is allowed and takes over the
                // unprefixed case from DefaultLoader.
                object oScheme = ex.Parameters.GetByName("Scheme", null);
                if (oScheme == null)
                    throw new ArgumentNullException("Error setting custom assembly loader! Scheme must be present! Use an empty string to override the default loader.");

                string scheme = oScheme.ToString();

                // Each scheme may be claimed by one extender only. A second claim throws and
                // leaves the map partly filled until the next rebuild.
                if (_schemeAsmLoaderMap.ContainsKey(scheme))
                    throw new ArgumentNullException("Error setting custom assembly loader! Scheme '" + scheme + "' already implemented by '" + _schemeAsmLoaderMap[scheme] + "'.");

                string implementor = ex.Parameters.GetByName("Implementor", string.Empty).ToString();

                if (string.IsNullOrEmpty(implementor))
                    throw new ArgumentNullException("Error setting custom assembly loader! Implementor must be present!");

                _schemeAsmLoaderMap[scheme] = implementor;
            }

            foreach (Config.Extension ex in tp.Extenders)
            {
                // Type loaders follow the same rules as assembly loaders, in their own map.
                object oScheme = ex.Parameters.GetByName("Scheme", null);
                if (oScheme == null)
                    throw new ArgumentNullException("Error setting custom type loader! Scheme must be present! Use an empty string to override the default loader.");

                string scheme = oScheme.ToString();

                if (_schemeTypeLoaderMap.ContainsKey(scheme))
                    throw new ArgumentNullException("Error setting custom type loader! Scheme '" + scheme + "' already implemented by '" + _schemeTypeLoaderMap[scheme] + "'.");

                string implementor = ex.Parameters.GetByName("Implementor", string.Empty).ToString();

                if (string.IsNullOrEmpty(implementor))
                    throw new ArgumentNullException("Error setting custom type loader! Implementor must be present!");

                _schemeTypeLoaderMap[scheme] = implementor;
            }
        }






        #region Nested type: DefaultLoader

        /// <summary>
        /// Fallback for both assemblies and types when no scheme loader is mapped, and usable
        /// before the kernel can resolve any loader. It wraps loaded assemblies in
        /// DotNetAssemblyRef so that ResolveType can recover the Assembly objects.
        /// </summary>
        internal class DefaultLoader : IAssemblyLoader, ITypeLoader
        {
            public IAssemblyReference LoadAssembly(Config.Assembly asmInfo)
            {
                // Try to use specified file
                Assembly asm = LocateAndLoadAssembly(asmInfo);

                LoggingV4.Log<DefaultLoader>.Info("Loaded assembly '{0}' from '{1}'", asm.FullName, asm.Location);

                return new DotNetAssemblyRef(asm);
            }

            /// <summary>
            /// Only DotNetAssemblyRef references are used. References from other assembly loaders
            /// are ignored here and leave only the AppDomain-wide search.
            /// </summary>
            public Type ResolveType(string typeName, IEnumerable<IAssemblyReference> asmRefs)
            {
                List<Assembly> loadedAsms = new List<Assembly>();
                DotNetAssemblyRef dar = null;
                foreach (IAssemblyReference asmRef in asmRefs)
                {
                    dar = asmRef as DotNetAssemblyRef;

                    if (dar != null)
                        loadedAsms.Add(dar.Assembly);
                }

                return ResolveTypeFromAsms(loadedAsms, typeName);
            }



            /// <summary>
            /// Carries a loaded Assembly through the generic IAssemblyReference interface between
            /// LoadAssembly and ResolveType.
            /// </summary>
            internal class DotNetAssemblyRef : IAssemblyReference
            {
                public Assembly Assembly;

                public DotNetAssemblyRef(Assembly assembly)
                {
                    Assembly = assembly;
                }
            }

            public delegate Assembly DotNetAssemblyLoadingDelegate(string asmName, Config.Assembly asmConfig);

            private static List<DotNetAssemblyLoadingDelegate> _loadingDelegates;

            /// <summary>
            /// Order matters because the first plan that returns a non-null assembly wins.
            /// Bootstrapper search paths come first, then an explicit path, this library's folder,
            /// the fragment file's folder and the entry or executing assembly's folder. After those
            /// come LoadFrom on the raw name and finally Assembly.Load as a full name.
            /// </summary>
            static DefaultLoader()
            {
                _loadingDelegates = new List<DotNetAssemblyLoadingDelegate>();
                _loadingDelegates.Add(LoadingPlans.LoadWithBootstrapperPathCollection);
                _loadingDelegates.Add(LoadingPlans.LoadWithFullPath);
                _loadingDelegates.Add(LoadingPlans.LoadFromApplicationStartupPath);
                _loadingDelegates.Add(LoadingPlans.LoadRelativeFromConfigFile);
                _loadingDelegates.Add(LoadingPlans.LoadFromDllPath);
                _loadingDelegates.Add(LoadingPlans.LoadWithNetLoader);
                _loadingDelegates.Add(LoadingPlans.LoadWithFullName);
            }

            public static Assembly LocateAndLoadAssembly(Config.Assembly asmConfig)
            {
                // Unlike the type path, everything after the first '|' is rejoined, so "s|a|b.dll"
                // searches for "a|b.dll" under scheme "s".
                string[] parts = asmConfig.Name.Split('|');
                string scheme, asmName;
                if (parts.Length == 1)
                {
                    scheme = string.Empty;
                    asmName = parts[0];
                }
                else
                {
                    scheme = parts[0];
                    asmName = string.Join("|", parts, 1, parts.Length - 1);
                }

                LoggingV4.Log<DefaultLoader>.Debug("Searching for assembly '{0}' specified with (optional) scheme '{1}'", asmName,
                    scheme);

                Assembly ret = null;
                foreach (DotNetAssemblyLoadingDelegate d in _loadingDelegates)
                {
                    // FileNotFoundException means this plan found nothing, so the next plan is
                    // tried. Any other exception stops the search and is wrapped in
                    // KernelException.
                    try
                    {
                        ret = d(asmName, asmConfig);
                        if (ret != null)
                            return ret;
                    }
                    catch (FileNotFoundException)
                    {
                        // do nothing
                    }
                    catch (Exception e)
                    {
                        throw new KernelException(
                            ".NET loading error while loading assembly '" + asmName + "'. See inner exception for details.",
                            e);
                    }
                }
                LoggingV4.Log<DefaultLoader>.Error("Unable to find assembly '{0}' specified with (optional) scheme '{1}'", asmName,
                    scheme);

                // Reached when every plan returned null or threw FileNotFoundException.
                throw new FileNotFoundException(String.Format("Unable to find specified assembly: {0}", asmName), asmName);
            }

            /// <summary>
            /// Searches the given assemblies in list order, then every assembly loaded in the
            /// current AppDomain. It returns the first exact match, or null if none has the type;
            /// GetType with throwOnError false yields null instead of throwing.
            /// </summary>
            private static Type ResolveTypeFromAsms(List<Assembly> loadedAsms, string typeName)
            {
                foreach (Assembly asm in loadedAsms)
                {
                    Type t = asm.GetType(typeName, false);
                    if (t != null)
                        return t;
                }

                // try all assemblies
                foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type t = asm.GetType(typeName, false);
                    if (t != null)
                        return t;
                }

                return null;
            }

            #region Nested type: LoadingPlans

            /// <summary>
            /// Each plan returns null when its location lacks the file, so LocateAndLoadAssembly
            /// moves on to the next one.
            /// </summary>
            private class LoadingPlans
            {
                private LoadingPlans()
                {
                } // can't instanciate

                internal static Assembly LoadWithFullPath(string asmName, Config.Assembly asmConfig)
                {
                    LoggingV4.Log<LoadingPlans>.Trace("Looking if '{0}' is specifies via full or relative path", asmName);

                    if (File.Exists(asmConfig.Name))
                        return Assembly.LoadFrom(asmName);
                    return null;
                }


                internal static Assembly LoadFromApplicationStartupPath(string asmName, Config.Assembly asmConfig)
                {
                    try
                    {
                        // Looks next to the file of the assembly containing this code, not next to
                        // the process executable.
                        string path = Assembly.GetExecutingAssembly().Location;
                        path = Path.GetDirectoryName(path);
                        LoggingV4.Log<LoadingPlans>.Trace("Looking if '{0}' can be found at {1}", asmName, path);

                        asmName = Path.Combine(path, asmName);
                        if (File.Exists(asmName))
                            return Assembly.LoadFrom(asmName);
                        return null;
                    }
                    catch (Exception x)
                    {
                        // Logs and rethrows. The caller then skips a FileNotFoundException and
                        // wraps any other exception, which ends the search.
                        LoggingV4.Log<LoadingPlans>.Warn("LoadFromApplicationStartupPath threw ", x);
                        throw;
                    }
                }

                internal static Assembly LoadRelativeFromConfigFile(string asmName, Config.Assembly asmConfig)
                {
                    // Skipped when the fragment has no description file on disk, leaving the later
                    // plans to try.
                    if (string.IsNullOrEmpty(asmConfig.ContainingFragment.DescriptionFileUrl) ||
                        !File.Exists(asmConfig.ContainingFragment.DescriptionFileUrl))
                        return null;

                    string path = Path.Combine(Path.GetDirectoryName(asmConfig.ContainingFragment.DescriptionFileUrl), asmName);

                    LoggingV4.Log<LoadingPlans>.Trace("Looking if '{0}' is specified as relative path from frgx file '{1}'", asmName, asmConfig.ContainingFragment.DescriptionFileUrl);

                    if (File.Exists(path))
                        return Assembly.LoadFrom(path);
                    return null;
                }

                internal static Assembly LoadFromDllPath(string asmName, Config.Assembly asmConfig)
                {
                    // Try to get the location from which the process started
                    Assembly entry = Assembly.GetEntryAssembly();
                    string path;
                    // GetEntryAssembly returns null when managed code is started from unmanaged
                    // code; then only the executing assembly's folder is tried.
                    if (entry != null)
                    {
                        path = new Uri(entry.Location).LocalPath;
                        if (!string.IsNullOrEmpty(path))
                        {
                            LoggingV4.Log<LoadingPlans>.Trace("Looking for '{0}' relative to EntryAssembly '{1}'", asmName, path);

                            string appPath = Path.Combine(Path.GetDirectoryName(path), asmName);
                            if (File.Exists(appPath))
                                return Assembly.LoadFrom(appPath);
                        }
                    }

                    // Otherwise, try to get the location of the process from which the method was called
                    entry = Assembly.GetExecutingAssembly();
                    if (entry != null)
                    {
                        path = new Uri(entry.Location).LocalPath;
                        if (!string.IsNullOrEmpty(path))
                        {
                            LoggingV4.Log<LoadingPlans>.Trace("Looking for '{0}' relative to ExecutingAssembly  '{1}'", asmName, path);

                            string dllPath = Path.Combine(Path.GetDirectoryName(path), asmName);
                            if (File.Exists(dllPath))
                                return Assembly.LoadFrom(dllPath);
                        }
                    }

                    return null;
                }

                internal static Assembly LoadWithBootstrapperPathCollection(string asmName, Config.Assembly asmConfig)
                {
                    // Search paths are tried in the bootstrapper's collection order, and the first
                    // folder that contains the file wins.
                    foreach (string path in Bootstrapper.Instance.AssemblySearchPathCollection)
                    {
                        string s = Path.Combine(path, asmName);
                        if (File.Exists(s))
                            return Assembly.LoadFrom(s);
                    }
                    return null;
                }

                internal static Assembly LoadWithNetLoader(string asmName, Config.Assembly asmConfig)
                {
                    LoggingV4.Log<DefaultLoader>.Trace("Looking if '{0}' can be resolved by .NET loader", asmName);
                    try
                    {
                        // LoadFrom resolves a bare name against the current directory. A missing
                        // file becomes null so the final plan is still tried.
                        return Assembly.LoadFrom(asmName);
                    }
                    catch (FileNotFoundException)
                    { // Do nothing
                        return null;
                    }
                }

                internal static Assembly LoadWithFullName(string asmName, Config.Assembly asmConfig)
                {
                    try
                    {
                        LoggingV4.Log<DefaultLoader>.Trace("Looking if '{0}' specifies a full name, using Assembly.Load", asmName);

                        // Treats the name as an assembly display name. A missing assembly gives
                        // null, after which LocateAndLoadAssembly throws its own
                        // FileNotFoundException.
                        return Assembly.Load(asmName);
                    }
                    catch (FileNotFoundException)
                    { // Do nothing
                        return null;
                    }
                }
            }

            #endregion
        }

        #endregion
    }

    #endregion
}
