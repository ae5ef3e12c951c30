/*
 * Extends the Castle MicroKernel default kernel. It registers itself as a component on
 * construction and adds a dynamic-fragments facility. Its many registration overloads funnel into
 * a few methods that build a ComponentModel, raise ComponentModelCreated, call
 * HandlerFactory.Create and then AddCustomComponent. Handler lookups fall back to a parent kernel.
 * The key and type indexers retry a failed resolve once after walking the component's constructor
 * dependencies. DynamicInvoke resolves a component by name, calls one of its public methods by
 * reflection, and always releases the component afterwards, either on the caller's thread or on a
 * background thread.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Castle.Core;
using Castle.DynamicProxy.Internal;
using Castle.MicroKernel;
using Castle.MicroKernel.ComponentActivator;
using Castle.MicroKernel.Handlers;
using Valvavel.Core.Components.Fragments;
using Valvavel.Core.Common.Diagnostics;
using VALVAVEL.Core.Diagnostics.LoggingV4;
using System.Threading;
using System.Reflection;

namespace Valvavel.Core.Common
{
   /// <summary>
   /// Enhance your .NET application or server by adding the Mosaico. components to your project.
   /// </summary> 
   [Serializable]
   public class Kernel : DefaultKernel, IDynamicInvocator
   {
      /// <summary>
      /// Static and shared by every kernel instance, because the static LogResolveError writes
      /// through it as well.
      /// </summary>
      private static readonly Logger _log = LogManager.GetCurrentClassLogger();
      #region CTr

      /// <summary>
      /// Starts as LiveWhereRegistered. Only the wrapping constructor below changes it, and only
      /// when it is passed something other than None.
      /// </summary>
      public InheritanceType DefaultInheritanceType
      {
         get { return _defaultInheritanceType; }
         set { _defaultInheritanceType = value; }
      }
      /// <summary>
      /// Several registration paths call HandlerFactory.Create(model), so this property must be
      /// assigned before them; neither constructor here sets it.
      /// </summary>
      public IHandlerFactory HandlerFactory { get { return _handlerFactory; } set { _handlerFactory = value; } }
      private InheritanceType _defaultInheritanceType = InheritanceType.LiveWhereRegistered;
      private IHandlerFactory _handlerFactory;

      /// <summary>
      /// Registers the kernel itself as an external instance under a fixed key, so components can
      /// be resolved with the kernel as a dependency. The dynamic fragments facility is added right
      /// after.
      /// </summary>
      public Kernel()
      {
         AddComponentInstance("MosaicoKernel", this);
         AddFacility(new DynamicFragmentsFacility());

         // The logging level is read only once, at construction. A kernel built while debug
         // logging is off never gets the LoggingResolver, even if debug logging is enabled later.
         if (LogManager.GetCurrentClassLogger().IsDebugEnabled)
            Resolver.AddSubResolver(new LoggingResolver());
      }

      /// <summary>
      /// Constructs a new <see cref="Kernel"/> that a mere wrapper around the given kernel to enforce different inheritance state.
      /// </summary>
      /// <param name="parentKernel">The kernel to be wrapped</param>
      /// <param name="inheritanceType">Inheritance type for the new wrapping kernel.</param>
      public Kernel(IKernel parentKernel, InheritanceType inheritanceType)
         : this()
      {
         // Because ": this()" runs first, the self-registration and facility setup have already
         // happened when this null check throws.
         if (parentKernel == null)
            throw new ArgumentNullException("parentKernel");

         // Once Parent is set, the GetHandler overrides below can fall back to the wrapped kernel
         // for keys or services this kernel lacks.
         Parent = parentKernel;
         if (inheritanceType != InheritanceType.None)
            DefaultInheritanceType = inheritanceType;
      }

      #endregion CTr

      #region Component registration

      /// <summary>
      /// Registers a component instance under the given key.
      /// </summary>
      /// <remarks>
      /// For the supported service of the instance, <see cref="ComponentModel.Services"/>, 
      /// the complete list of directly implemented interfaces is registered.
      /// </remarks>
      /// <param name="key">demanded key-name</param>
      /// <param name="instance">Instance of the given type.</param>
      public void AddComponentInstance(string key, object instance)
      {
         // Keys must be non-null and non-empty, and a null instance is rejected. The services come
         // from the instance's runtime type, not from a declared type.
         if (key == null)
            throw new ArgumentNullException("key");
         if (key.Length == 0)
            throw new ArgumentException("Key must not be empty or null", "key");
         if (instance == null)
            throw new ArgumentNullException("instance");

         Type classType = instance.GetType();

         // Service list example: an instance of class Foo : IBar, IDisposable is registered for
         // the services Foo and IBar. The filter matches the simple type name, so any interface
         // named IDisposable is left out, whatever its namespace.
         Type[] interfaces = classType.GetAllInterfaces();
         var typeList = new List<Type>();
         typeList.Add(classType);

         if (interfaces != null && interfaces.Length > 0)
         {
            // IDisposable is not registered as a service.
            typeList.AddRange(interfaces.Where(i => i.Name != "IDisposable"));
         }

         AddComponentInstanceImpl(key, instance, classType, typeList);
      }

      /// <summary>
      /// Registers a component instance under the given key and the given typeList.
      /// </summary>
      /// <param name="key">Key under which the instance should be provided by <see cref="Kernel.this[]"/></param>
      /// <param name="type">service this instance implements</param>
      /// <param name="instance">Instance of the given type.</param>
      public void AddComponentInstance(string key, System.Type type, object instance)
      {
         if (key == null)
            throw new ArgumentNullException("key");
         if (key.Length == 0)
            throw new ArgumentException("Key must not be empty or null", "key");
         if (instance == null)
            throw new ArgumentNullException("instance");

         // In this overload only the given type is registered as a service, while the instance's
         // runtime type becomes the implementation type.
         Type classType = instance.GetType();
         List<Type> typeList = new List<Type>();
         typeList.Add(type);

         AddComponentInstanceImpl(key, instance, classType, typeList);
      }

      /// <summary>
      /// Shared by both instance overloads. Castle's ExternalInstanceActivator returns the object
      /// stored under ExtendedProperties["instance"] instead of constructing one. Unlike the other
      /// registration paths, this one neither raises ComponentModelCreated nor calls
      /// HandlerFactory.Create.
      /// </summary>
      private void AddComponentInstanceImpl(string key, object instance, Type classType, List<Type> typeList)
      {
         ComponentModel model = new ComponentModel(new ComponentName(key, true), typeList, classType, null);
         model.CustomComponentActivator = typeof(ExternalInstanceActivator);
         model.ExtendedProperties["instance"] = instance;

         AddCustomComponent(model);
      }

      /// <summary>
      ///Gets a service of the given type under given key. 
      /// </summary>
      /// <typeparam name="T">Type of the service object</typeparam>
      /// <param name="componentKey">component key</param>
      /// <returns>An object implementing the given service, <c>null</c> if no matching component could be found.</returns>
      [Obsolete("Use Resolve<T>(string) instead")]
      public T GetService<T>(string componentKey) where T : class
      {
         return base.Resolve<T>(componentKey);
      }

      /// <summary>
      /// Gets a service of the given type. The type is used as ComponentKey.
      /// </summary>
      /// <typeparam name="T">Type of the service object</typeparam>
      /// <returns> an object implementing the given service, <c>null</c> if no matching component could be found. </returns>
      [Obsolete("Use Resolve<T>() instead")]
      public T GetService<T>() where T : class
      {
         // Goes through the type indexer, so this call gets its existence check, its retry after
         // dependency resolution and its error logging.
         Type t = typeof(T);
         // primary service type as key (T)
         return (T)this[t];
      }

      [Obsolete("Use Resolve(Type) instead")]
      public object GetService(System.Type atomType)
      {
         return base.Resolve(atomType);
      }

      /// <summary>
      /// Registers a new compoent in the kernel.
      /// </summary>
      /// <param name="key">A name for the component</param>
      /// <param name="primaryService">The type which be the primary key</param>
      /// <param name="classType">The implementation type.</param>
      public void AddComponentWithParameters(string key, Type primaryService, Type classType, IEnumerable<KeyValuePair<string, object>> parameters)
      {
         if (key == null)
            throw new ArgumentNullException("key");
         if (key.Length == 0)
            throw new ArgumentException("key must not be empty string", "key");
         if (primaryService == null)
            throw new ArgumentNullException("primaryService");
         if (classType == null)
            throw new ArgumentNullException("classType");

         // Here the model is built with a single service and no extended properties. The event is
         // raised and the handler created before the parameters are copied in.
         ComponentName name = new ComponentName(key, true);
         ComponentModel model = ComponentModelBuilder.BuildModel(name, new Type[] { primaryService }, classType, null);
         RaiseComponentModelCreated(model);

         HandlerFactory.Create(model);
         // Each parameter value is stored as its ToString() text. For example, the pair ("port",
         // 8080) becomes the parameter "port" with the value "8080".
         if (parameters != null)
            foreach (KeyValuePair<string, object> pair in parameters)
               model.Parameters.Add(pair.Key, pair.Value.ToString());

         AddCustomComponent(model);
      }

      public void AddComponentWithParameters(string key, Type serviceType, Type classType,
          params KeyValuePair<string, object>[] parameters)
      {
         // The cast to IEnumerable is needed. Without it, the array argument would bind to this
         // params overload again and recurse forever.
         AddComponentWithParameters(key, serviceType, classType, parameters as IEnumerable<KeyValuePair<string, object>>);
      }

      /// <summary>
      /// Registers a new compoent in the kernel.
      /// </summary>
      /// <param name="key">A name for the component</param>
      /// <param name="serviceTypes">The array of services</param>
      /// <param name="classType">The implementation type.</param>
      public void AddComponentWithParameters(string key, Type[] serviceTypes, Type classType, IEnumerable<KeyValuePair<string, object>> parameters)
      {
         // Passing null extended properties and a lifestyle of 0 keeps whatever lifestyle
         // ComponentModelBuilder derived for the class.
         AddComponentWithParameters(key, serviceTypes, classType, parameters, null, 0);
      }

      [Obsolete("Use (string key, Type[] serviceTypes, Type classType) instead")]
      public void AddComponent(string key, Type serviceType, Type classType)
      {
         // An empty key is reported as ArgumentNullException here, while the other overloads
         // report it as ArgumentException.
         if (string.IsNullOrEmpty(key))
            throw new ArgumentNullException("key");
         if (serviceType == null)
            throw new ArgumentNullException("serviceType");
         if (classType == null)
            throw new ArgumentNullException("classType");
         AddComponentWithParameters(key, new Type[] { serviceType }, classType, null);
      }

      public void AddComponent(string key, Type[] serviceTypes, Type classType)
      {
         if (string.IsNullOrEmpty(key))
            throw new ArgumentNullException("key");
         if (serviceTypes == null)
            throw new ArgumentNullException("serviceTypes");
         if (serviceTypes.Length == 0)
            throw new ArgumentException("Parameter serviceTypes must have at least one element", "serviceTypes");
         if (classType == null)
            throw new ArgumentNullException("classType");
         AddComponentWithParameters(key, serviceTypes, classType, null);
      }

      public void AddComponent(string key, Type[] serviceTypes, Type classType, LifestyleType lifestyle)
      {
         if (string.IsNullOrEmpty(key))
            throw new ArgumentNullException("key");
         if (serviceTypes == null)
            throw new ArgumentNullException("serviceTypes");
         if (serviceTypes.Length == 0)
            throw new ArgumentException("Parameter serviceTypes must have at least one element", "serviceTypes");
         if (classType == null)
            throw new ArgumentNullException("classType");

         // Passes an empty parameter list and an empty extended-property dictionary, so only the
         // explicit lifestyle changes the built model.
         AddComponentWithParameters(key, serviceTypes, classType, new KeyValuePair<String, object>[] { }, new Dictionary<string, object>(), lifestyle);
      }

      /// <summary>
      /// Registers a new compoent in the kernel.
      /// </summary>
      /// <param name="key">A name for the component</param>
      /// <param name="serviceTypes">The array of services</param>
      /// <param name="classType">The implementation type.</param>
      /// <param name="parameters">component parameters</param>
      /// <param name="extendedProperties">additional properties</param>
      /// <param name="lifestyleType">the lifestyle the component shall provide (or <see langword="0"/> for default lifestyle)</param>
      public void AddComponentWithParameters(string key, Type[] serviceTypes, Type classType, IEnumerable<KeyValuePair<string, object>> parameters, IDictionary<string, object> extendedProperties, LifestyleType lifestyleType)
      {
         // This overload checks the key only for null, so an empty key passes through to
         // ComponentName.
         if (key == null)
            throw new ArgumentNullException("key");
         if (serviceTypes == null)
            throw new ArgumentNullException("serviceTypes");
         if (serviceTypes.Length == 0)
            throw new ArgumentException("Count of passed serviceTypes must not be zero.", "serviceTypes");
         if (classType == null)
            throw new ArgumentNullException("classType");

         ComponentName name = new ComponentName(key, true);

         // The extended properties are wrapped as named Arguments, and the builder then places
         // them on the model.
         ComponentModel model = ComponentModelBuilder.BuildModel(name, serviceTypes, classType,
                                                                     extendedProperties == null
                                                                        ? null
                                                                        : Arguments.FromNamed(extendedProperties));
         // A lifestyle of 0 means "leave the builder's choice"; any other value overrides it.
         if (lifestyleType != 0)
            model.LifestyleType = lifestyleType;

         if (parameters != null)
            foreach (KeyValuePair<string, object> pair in parameters)
               model.Parameters.Add(pair.Key, pair.Value.ToString());

         // The event fires only after the lifestyle and parameters are set, so its subscribers see
         // the finished model before the handler is created and the component is added.
         RaiseComponentModelCreated(model);
         HandlerFactory.Create(model);
         AddCustomComponent(model);

      }

      public void AddComponentWithParameters(string key, Type[] serviceTypes, Type classType, params KeyValuePair<string, object>[] parameters)
      {
         AddComponentWithParameters(key, serviceTypes, classType, parameters as IEnumerable<KeyValuePair<string, object>>);
      }
      #endregion

      public void AddFullComponentWithParameters(string key, System.Type classType, IEnumerable<KeyValuePair<string, object>> dictionary)
      {
         if (key == null)
         { throw new ArgumentNullException("key"); }
         if (classType == null)
         { throw new ArgumentNullException("classType"); }

         // The services are the interfaces returned by GetInterfaces, inherited ones included and
         // IDisposable not filtered out. For class Foo : IBar, the only service is IBar and Foo
         // itself is not one. A class with no interfaces serves as its own service.
         Type[] ifaces = classType.GetInterfaces();
         if (ifaces.Length == 0)
            AddComponentWithParameters(key, classType, classType, dictionary);
         else
            AddComponentWithParameters(key, ifaces, classType, dictionary);
      }
      public void AddFullComponentWithParameters(string key, System.Type classType, params KeyValuePair<string, object>[] dictionary)
      {
         // The cast routes the call to the IEnumerable overload; without it the params overload
         // would call itself.
         AddFullComponentWithParameters(key, classType, (IEnumerable<KeyValuePair<string, object>>)dictionary);
      }


      #region dynamic handlers
      //Handler fuer alle Proxies erstellen:
      public void AddComponentDynamic(string key, Type classType)
      {
         // The class type doubles as the service type, so the component is looked up by its
         // concrete type.
         AddComponentDynamic(key, classType, classType);
      }

      public void AddComponentDynamic(string key, Type classType, LifestyleType lifestyle)
      {
         AddComponentDynamic(key, classType, classType, lifestyle);
      }

      public void AddComponentDynamic(string key, Type classType, LifestyleType lifestyle, bool overwriteLifestyle)
      {
         AddComponentDynamic(key, classType, classType, lifestyle, overwriteLifestyle);
      }

      /// <summary>
      /// Adds another handler for the given service and implementation type with singleton lifestyle.
      /// </summary>
      public virtual void AddComponentDynamic(string key, Type serviceType, Type classType)
      {
         // The lifestyle defaults to Singleton, but with overwriteLifestyle false a lifestyle the
         // builder already found on the class still wins.
         AddComponentDynamic(key, serviceType, classType, LifestyleType.Singleton);
      }

      public void AddComponentDynamic(string key, Type serviceType, Type classType, Castle.Core.LifestyleType lifestyle)
      {
         AddComponentDynamic(key, serviceType, classType, lifestyle, false);
      }

      public void AddComponentDynamic(string key, Type serviceType, Type classType, Castle.Core.LifestyleType lifestyle, bool overwriteLifestyle)
      {
         if (key == null)
            throw new ArgumentNullException("key");
         if (key.Length == 0)
            throw new ArgumentException("Key must not be empty or null.", "key");
         if (serviceType == null)
            throw new ArgumentNullException("serviceType");
         if (classType == null)
            throw new ArgumentNullException("classType");
         // Undefined is rejected because that value is what the check below treats as "builder
         // found no lifestyle".
         if (lifestyle == LifestyleType.Undefined)
            throw new ArgumentException("The specified lifestyle must be Thread, Transient, or Singleton.", "lifestyle");

         ComponentName name = new ComponentName(key, true);
         ComponentModel model = ComponentModelBuilder.BuildModel(name, new Type[] { serviceType }, classType, null);


         // Example: a class the builder marks as transient, registered here with Singleton and
         // overwriteLifestyle false, stays transient. With overwriteLifestyle true, it becomes a
         // singleton.
         if (overwriteLifestyle || model.LifestyleType == LifestyleType.Undefined)
            model.LifestyleType = lifestyle;

         RaiseComponentModelCreated(model);
         HandlerFactory.Create(model);
         AddCustomComponent(model);
      }
      #endregion

      #region overriden methods
      /// <summary>
      /// Derives a handler for a key from the kernel's sub-systems. If a user defines a X-Kernel deriving
      /// from this one, he or she may place another lookup mechanism if needed by astracting this method.
      /// </summary>
      /// <param name="key">key that shall derive the handler</param>
      /// <returns>Handler for <paramref name="key"/> if existing; otherwise <c>null</c></returns>
      public override IHandler GetHandler(string key)
      {
         if (key == null)
            throw new ArgumentNullException("key");

         // This kernel's own naming subsystem is searched first. Only on a miss is the parent
         // asked, and the parent's own override may in turn ask its parent.
         IHandler handler = NamingSubSystem.GetHandler(key);
         if (handler == null && Parent != null)
         {
            handler = Parent.GetHandler(key);
         }

         return handler;
      }

      /// <summary>
      /// Derives a handler for a key from the kernel's sub-systems. If a user defines a X-Kernel deriving
      /// from this one, he or she may place another lookup mechanism if needed by astracting this method.
      /// </summary>
      /// <param name="service">type that shall derive the handler</param>
      /// <returns>Handler for <paramref name="service"/> if existing; otherwise <c>null</c></returns>
      public override IHandler GetHandler(Type service)
      {
         if (service == null)
            throw new ArgumentNullException("service");

         // Lookup order: the exact type, then its open generic definition, then the parent. For
         // example, IRepo<Order> falls back to a handler registered for IRepo<>. The parent
         // receives the original closed type, not the definition.
         IHandler handler = NamingSubSystem.GetHandler(service);

         if (handler == null && service.IsGenericType)
         {
            handler = NamingSubSystem.GetHandler(service.GetGenericTypeDefinition());
         }

         if (handler == null && Parent != null)
         {
            handler = Parent.GetHandler(service);
         }

         return handler;
      }

      #endregion

      public object DynamicInvoke(
          string componentName,
          string methodName,
          params object[] parameters)
      {
         // Resolution happens on the caller's thread, so an unknown name throws before any method
         // is invoked.
         object component = Resolve(componentName, null);
         if (component == null)
         {
            throw new KernelException("No component with name '" + componentName + "' found");
         }

         try
         {
            // Matches a public instance method by name, ignoring case. Argument coercion uses the
            // invariant culture, and the method's return value is passed back to the caller.
            return component.GetType().InvokeMember(methodName,
                BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.IgnoreReturn,
                null,
                component,
                parameters, CultureInfo.InvariantCulture);
         }
         catch (TargetException ex)
         {
            // Only TargetException is logged here before being rethrown. Other exceptions, such as
            // a TargetInvocationException wrapping the method's own error, propagate without this
            // log entry, though the finally block still runs for them.
            _log.Warn("DynamicInvoke of {0}.{1} with {2} parameters threw exception {3}", componentName, methodName, parameters.Length, ex);
            throw;
         }
         finally
         {
            // The release runs whether the call succeeded or failed. Exceptions from the release
            // are logged and swallowed, so they cannot replace the call's result or its original
            // exception.
            try
            {
               ReleaseComponent(component);
            }
            catch (Exception x)
            {
               _log.Warn(String.Format(CultureInfo.InvariantCulture, "Exception upon release of component {0}:{1}", componentName, component.GetHashCode()), new object[] { x });
            }
         }
      }

      public void DynamicInvokeAsync(
    string componentName,
    string methodName,
    params object[] parameters)
      {
         // The resolve and the existence check run synchronously, so only the method call itself
         // is deferred to the new thread.
         object component = Resolve(componentName, null);
         if (component == null)
         {
            throw new KernelException("No component with name '" + componentName + "' found");
         }

         var t = new Thread(delegate()
         {
            try
            {
               // No culture is passed here, so argument coercion uses the thread's current
               // culture, unlike in DynamicInvoke.
               component.GetType().InvokeMember(methodName,
                BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.IgnoreReturn,
                null,
                component,
                parameters);
            }
            catch (Exception ex)
            {
               // Every exception from the call is logged and dropped, and the caller never learns
               // whether the method ran or what it returned.
               _log.Warn("Ignoring exception from DynamicInvokeAsync of {0}.{1} with {2} parameters threw exception {3}", componentName, methodName, parameters.Length, ex);
               // nothing to do. The logger logs the exception itself
               // but this is a async call so only the logger can log it
            }
            finally
            {
               try
               {
                  ReleaseComponent(component);
               }
               catch (Exception x)
               {
                  _log.Warn(String.Format(CultureInfo.InvariantCulture, "Exception upon release of component {0}:{1}", componentName, component.GetHashCode()), new object[] { x });
               }
            }

         });
         // As a background thread it does not keep the process alive, so a call still running at
         // shutdown may be cut off.
         t.IsBackground = true;
         t.Start();
      }


      public virtual void AddComponent(string key, Type classType)
      {
         // Registers the class as its own sole service through the array overload, which also
         // validates the arguments.
         AddComponent(key, new Type[] { classType }, classType);
      }

      public virtual void AddComponent(string key, Type classType, LifestyleType lifestyle)
      {
         AddComponent(key, new Type[] { classType }, classType, lifestyle);
      }

      public virtual object this[string key]
      {
         get
         {
            try
            {
               // The null check sits inside the outer try, so even an ArgumentNullException passes
               // through the error logging before it is rethrown.
               if (key == null)
                  throw new ArgumentNullException("key");

               _log.Trace("Component by name requested: '{0}'", key);

               // Checking HasComponent first turns a missing key into a logged
               // ComponentNotFoundException, instead of an error raised from deep inside
               // resolution.
               if (!HasComponent(key))
               {
                  _log.Error("No component with name '{0}' found. Check logfile.", key);
                  throw new ComponentNotFoundException(key, null);
               }

               try
               {
                  _log.Trace("Resolve 'key as string' {0}", key);
                  return Resolve(key, null);
               }
               catch (HandlerException hEx)
               {
                  _log.Warn("Error resolve by 'key as string' {0}: {1}", key, hEx.Message);

                  // On a HandlerException, each registered constructor dependency is resolved one
                  // by one, and the failures are logged per dependency, before one retry. If the
                  // retry throws again, the exception propagates to the outer catch.
                  HandleConstructorDependencies(GetHandler(key));
                  return Resolve(key, null);
               }
            }
            catch (Exception ex)
            {
               // Detailed logging runs only when error logging is enabled. The original exception
               // is always rethrown unchanged.
               if (_log.IsErrorEnabled)
                  LogResolveError(key, ex, "string");
               throw;
            }
         }
      }

      /// <summary>
      /// Logs the exception and at most 10 levels of inner exceptions. Example: a chain A→B→C logs
      /// A's message and stack trace, then B as "no0" and C as "no1". For activator exceptions, the
      /// component name, and for inner ones also the lifestyle, are added.
      /// </summary>
      private static void LogResolveError(string key, Exception ex, string resolvetype)
      {
         _log.Error("Failed on resolve 'key as {2}' {0}: {1}", key, ex.Message, resolvetype);
         if (ex is ComponentActivatorException)
         {
            _log.Error("Failed on resolve 'ComponentName': {0}", ((ComponentActivatorException)ex).ComponentModel.ComponentName);
         }

         _log.Error(ex.StackTrace);
         var inner = ex.InnerException;
         int innerDepth = 0;
         while (innerDepth < 10 && inner != null)
         {
            var activatorException = inner as ComponentActivatorException;
            if (activatorException != null)
            {
               _log.Error("Failed on resolve {0}: InnerException no{3} '{2}' : {1} - {4}/{5}", key, activatorException.Message, inner.GetType().Name, innerDepth, activatorException.Component.ComponentName, activatorException.Component.LifestyleType);
            }
            else
            {
               _log.Error("Failed on resolve {0}: InnerException no{3} '{2}' : {1}", key, inner.Message, inner.GetType().FullName, innerDepth);
            }
            _log.Error(inner.StackTrace);
            inner = inner.InnerException;
            innerDepth++;
         }
      }

      public virtual object this[System.Type key]
      {
         get
         {
            try
            {
               if (key == null)
                  throw new ArgumentNullException("key");

               _log.Trace("Component by service requested: '{0}'", key.FullName);

               if (!HasComponent(key))
               {
                  _log.Error("No component with service '{0}' found. Check logfile.", key.FullName);
                  throw new ComponentNotFoundException(key);
               }

               // The handler is looked up before the first attempt, so the retry path can walk its
               // constructors without another lookup.
               var handler = GetHandler(key);
               try
               {
                  _log.Trace("Resolve 'key as type' {0}", key);
                  return base.Resolve(key);
               }
               catch (HandlerException hEx)
               {
                  _log.Warn("Error resolve 'key as type' {0}: {1}", key, hEx.Message);

                  HandleConstructorDependencies(handler);
                  return base.Resolve(key);

               }
            }
            catch (Exception ex)
            {
               if (_log.IsErrorEnabled)
                  LogResolveError(key != null ? key.FullName : null, ex, "type");
               throw;
            }
         }
      }

      public T Resolve<T>()
      {
         // Routes through the type indexer, so this call gets its existence check, its
         // dependency-walking retry and its error logging.
         return (T)(this[typeof(T)]);
      }

      private void HandleConstructorDependencies(IHandler handler)
      {
         // Only DefaultHandler exposes the component model's constructor candidates here; any
         // other handler type is silently skipped.
         var defHandler = handler as DefaultHandler;
         if (defHandler != null)
         {
            foreach (ConstructorCandidate constCandidate in defHandler.ComponentModel.Constructors)
            {
               HandleConstructorDependencies(constCandidate);
            }
         }
      }

      private void HandleConstructorDependencies(ConstructorCandidate constCandidate)
      {
         // Every constructor candidate's parameters are tried, not only those of the constructor
         // Castle would pick. Each resolved instance is discarded.
         var parameters = constCandidate.Constructor.GetParameters();
         foreach (ParameterInfo param in parameters)
         {
            // Parameters with no registered component, such as primitives supplied as parameters,
            // are skipped.
            if (HasComponent(param.ParameterType))
            {
               try
               {
                  base.Resolve(param.ParameterType);
               }
               catch (HandlerException hEx)
               {
                  // A failing dependency is logged and its own constructor dependencies are walked
                  // next. The recursion therefore follows the dependency graph down to the first
                  // types that resolve, or to those with no registered dependencies.
                  _log.Warn("Error resolve {0}: {1}", param.ParameterType.FullName, hEx.Message);
                  var depHandler = GetHandler(param.ParameterType);
                  HandleConstructorDependencies(depHandler);
               }
            }
         }
      }

   }
}
