/*
 * Collects the components read from configuration and indexes each one three ways: by its name, by
 * its type name, and under every service it exposes. AddComponent fills all three maps in one
 * call. Name and type entries are replaced by a later component with the same key, while the
 * service map builds up a list per service.
 */
using System;
using System.Collections.Generic;
using Valvavel.Core.Components.Fragments.Config;
using VALVAVEL.Core.Diagnostics.LoggingV4;

namespace Valvavel.Core.Components.Fragments {
  internal class ConfReadingContext {
    IKernel _kernel;
    DependencyTree _dependencyTree;

    public IKernel Kernel { get{ return _kernel; } }
    public DependencyTree DependencyTree { get { return _dependencyTree; } set { _dependencyTree = value; } }
    /// <summary>
    /// Fetched from the kernel by type on every read, and null when that entry is not an IRegistry.
    /// </summary>
    public IRegistry Registry { get { return _kernel[typeof(IRegistry)] as IRegistry; } }

    public Dictionary<string, Component> ComponentsByKernelKey = new Dictionary<string, Component>();
    public Dictionary<string, Component> ComponentsByTypeName = new Dictionary<string, Component>();
    public Dictionary<string, ICollection<Component>> ComponentsByServiceName = new Dictionary<string, ICollection<Component>>();

    public ConfReadingContext(IKernel kernel) {
      _kernel = kernel;
    }

    public void AddComponent(Component cai) {
      // Indexer assignment means a repeated Name or Type overwrites the earlier component instead
      // of throwing.
      ComponentsByKernelKey[cai.Name] = cai;
      ComponentsByTypeName[cai.Type] = cai;
      if (null != cai.ExposedServices) {
        foreach (var expServ in cai.ExposedServices) {
          AddService(expServ, cai);
        }
      }
    }

    private void AddService(string serviceName, Component cai) {
      ICollection<Component> components = null;
      // The first component exposing a service creates that service's list, and later ones are
      // appended to it.
      if (!ComponentsByServiceName.TryGetValue(serviceName, out components)) {
        components = ComponentsByServiceName[serviceName] = new List<Component>();
      }
      components.Add(cai);
    }


  }

}
