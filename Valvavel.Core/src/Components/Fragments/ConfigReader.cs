/*
 * Loads fragment configuration files into the kernel's registry by parsing each fragment XML file
 * in three passes. The first pass reads the components, dependencies and info of every file,
 * records the components in a ConfReadingContext and hands them to the dynamic loader.
 * BuildDependencyTree then layers the fragments so that each one sits below the fragments whose
 * components it references. The second pass maps assemblies, resources and extension points, and
 * the third pass maps extensions. The third pass runs only after every extension point is
 * registered, because ExtensionNSResolver looks each point and its namespace mapping up while the
 * XML is being mapped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Globalization;

using Castle.MicroKernel;

using Valvavel.Core.Common;
using Valvavel.Core.Common.XmlMapper;
using Valvavel.Core.Components.Fragments.Config;

using VALVAVEL.Core.Diagnostics.LoggingV4;

namespace Valvavel.Core.Components.Fragments
{
  public class ConfigReader : IConfigReader
  {
    /// <summary>
    /// Each component read in the first pass is registered here as available before any later pass
    /// runs.
    /// </summary>
    private IDynamicLoader mLoader;

    /// <summary>
    /// Gives each ConfReadingContext its registry, which is resolved from this kernel.
    /// </summary>
    private IKernel mKernel;

    public const string FragmentConfigfileExtention = "frgx";

    /// <summary>
    /// Expected root namespace of fragment files; CheckDocumentNamespace only warns when a file's
    /// root namespace differs.
    /// </summary>
    public const string FragmentConfigfileNamespace = "http://schemas.publisher.example/Valvavel/Core/Kernel-1.0/Fragments";

    public const string ExtentionNSFileExtention = "extns";
    /// <summary>
    /// Extension namespace files declare the Namespace mappings that ExtensionNSResolver later
    /// looks up by an extension point's namespace.
    /// </summary>
    public const string ExtentionNSFileNamespace = "http://schemas.publisher.example/Valvavel/Core/Kernel-1.0/ExtensionNamespaces";

    public ConfigReader(IKernel kernel, IDynamicLoader loader)
    {
      this.mLoader = loader;
      this.mKernel = kernel;
    }

    /// <summary>
    /// Supplies a default ConfigurationFileFilter, whose empty wildcard the overload below turns
    /// into "*.frgx".
    /// </summary>
    public int RegisterFragments(string dirName)
    {
      if(string.IsNullOrEmpty(dirName))
      {
        Log<ConfigReader>.Error("RegisterFragments: no files supplied");
        throw new ArgumentNullException("dirName");
      }
      
      return RegisterFragments(dirName, new ConfigurationFileFilter());
    }

    /// <summary>
    /// Checks the arguments, reads the directory tree and returns the size of the registry's
    /// fragment collection after the read.
    /// </summary>
    public int RegisterFragments(string dirName, ConfigurationFileFilter filter)
    {
      Log<ConfigReader>.Debug("RegisterFragments: Directory '{0}', WorkDir: {1}", dirName, Environment.CurrentDirectory);
      if(string.IsNullOrEmpty(dirName))
      {
        throw new ArgumentNullException("dirName");
      }
      if(filter == null)
      {
        throw new ArgumentNullException("filter");
      }
      if(! Directory.Exists(dirName))
      {
        Log<ConfigReader>.Error("RegisterFragments: Directory '"+dirName+"'does not exist");
        throw new ArgumentException("Directory '"+dirName+"'does not exist", "dirName");
      }
      // The validator returns the problem as an exception object instead of throwing it, so it can
      // be logged before being rethrown.
      Exception exc = FilterHelper.ValidateFiler(filter);
      if(exc != null)
      {
        Log<ConfigReader>.Error("Invalid kernel config file filter specified", exc);
        throw exc;
      }
      
      
      // This writes the default wildcard into the caller's filter object, so the caller sees the
      // change after the call returns.
      if(filter.FileWildcard==null || filter.FileWildcard.Trim().Length==0)
      {
        filter.FileWildcard="*."+ConfigReader.FragmentConfigfileExtention;
      }

      ICollection<FragmentDescription>
        fdescs = null;
      try
      {
        fdescs = ReadTopDirectory(dirName, filter);
      }
      catch(Exception e)
      {
        Log<ConfigReader>.Error("Error reading kernel configuration files", e);
        // The bare throw keeps the original stack trace; the exception is logged here only for
        // diagnostics.
        throw;
      }

      Log<ConfigReader>.Info("KERNEL {3}: Read {0} fragment configurations from {1}, WorkDir: {2}", fdescs.Count, dirName, Environment.CurrentDirectory, this.mKernel.GetHashCode());

      return fdescs.Count;
    }

    /// <summary>
    /// Registers one file on its own: no extension namespace files are read, no filter applies and
    /// no dependency ordering is done across fragments. Its extensions can therefore resolve only
    /// against extension points and namespace mappings already in the registry.
    /// </summary>
    public void RegisterFragment(string fileName)
    {
      if(string.IsNullOrEmpty(fileName))
      {
        throw new ArgumentNullException("fileName", "fileName may not be null or empty");
      }
      ConfReadingContext
        ctx = new ConfReadingContext(mKernel);
      // This path never builds a global dependency tree, so the context carries none.
      ctx.DependencyTree = null;
      
      // The steps down to AddFragment repeat ReadDependenciesOnly without the filter check.
      FragmentDescription
        newFragment = ReadFragmentFileWithDependenciesOnly(ctx, fileName);


      foreach(Component cai in newFragment.ContainedComponents)
      {
        cai.ContainingFragment = newFragment;
        ctx.AddComponent(cai);
      }

      // Every dependency entry is cast to Component, so an entry of any other IDependencyInfo type
      // throws InvalidCastException.
      foreach(IDependencyInfo di in newFragment.Dependencies)
      {
        ((Component) di).ContainingFragment = newFragment;
      }

      newFragment.LoadState = FragmentLoadState.Dependencies;

      ctx.Registry.AddFragment(newFragment);

      foreach(Component cai in newFragment.ContainedComponents)
      {
        mLoader.RegisterAvailableComponent(cai);
      }

      // A tree rooted at the new fragment drives passes two and three for that fragment alone.
      DependencyTree dep = new DependencyTree(newFragment);

      ReadWoExtension(ctx, dep);
      ReadExtensions(ctx, dep);

      newFragment.LoadState = FragmentLoadState.Extensions;
    }
    
    /// <summary>
    /// The order of steps matters. Namespace mappings and first-pass data must exist before the
    /// tree is built, the tree must exist before references are rewritten, and all extension points
    /// must be registered before the extension pass begins.
    /// </summary>
    private ICollection<FragmentDescription> ReadTopDirectory(string dirName, ConfigurationFileFilter filter)
    {
      ConfReadingContext
        ctx = new ConfReadingContext(mKernel);
      
      // Extension namespace files are read from the whole tree without the fragment filter.
      ReadExtensionNamespaceFiles(ctx, dirName);

      ReadDependenciesOnlyRecursive(ctx, dirName, filter);

      ctx.DependencyTree = BuildDependencyTree(ctx);

      RewriteDependencies(ctx);

      // The loops run over the children of a root that has no fragment, so the null-fragment root
      // itself is never read.
      foreach(DependencyTree dt in ctx.DependencyTree.DependentFragments)
      {
        ReadWoExtension(ctx, dt);
      }
      // This second loop starts only after the first has finished for every subtree, so an
      // extension can target a point from any fragment, not just one of its ancestors.
      foreach(DependencyTree dt in ctx.DependencyTree.DependentFragments)
      {
        ReadExtensions(ctx, dt);
      }

      return ctx.Registry.Fragments;
    }

    /// <summary>
    /// Recursively reads every ".extns" file under dirName and adds each declared Namespace to the
    /// registry. Any failure is logged as fatal and rethrown, which aborts the whole registration.
    /// </summary>
    private static void ReadExtensionNamespaceFiles(ConfReadingContext ctx, string dirName)
    {
      
      string[]
        nsFiles = Directory.GetFiles(dirName, "*."+ConfigReader.ExtentionNSFileExtention);
      
      foreach(string fileName in nsFiles)
      {
        try
        {
          XmlMapper
            mapper = new XmlMapper();

          XmlDocument
            xdoc = new XmlDocument();
          xdoc.Load(fileName);
          
          // The mapper maps both the empty XML namespace and the expected one to the CLR namespace
          // of ExtensionNamespaces, so files without a namespace still map.
          ConfigReader.AddMapperNamespaces(mapper, ConfigReader.ExtentionNSFileNamespace, typeof(ExtensionNamespaces));
          ConfigReader.CheckDocumentNamespace(xdoc, ConfigReader.ExtentionNSFileNamespace);
          
          ExtensionNamespaces
            configs = null;
          try
          {
            configs =  mapper.ProcessXmlDoc(xdoc) as ExtensionNamespaces;
            if(configs == null)
            {
              throw new KernelException("Returned xml parser object is null");
            }
          }
          catch(Exception e)
          {
            throw new KernelException("Could not process extension namespace file '"+fileName+"'", e);
          }
          foreach(Namespace n in configs.Namespaces)
          {
            ctx.Registry.AddNamespaceMapping(n);
          }
        }
        catch(Exception e)
        {
          Log<ConfigReader>.Fatal("Fatal error during read of extension namespace file '"+fileName+"'", e);
          throw;
        }
      }
      string[]
        subdirs = Directory.GetDirectories(dirName);
      foreach(string s in subdirs)
      {
        ReadExtensionNamespaceFiles(ctx, s);
      }
    }

    /// <summary>
    /// Files in a directory are read before its subdirectories, depth first.
    /// </summary>
    private void ReadDependenciesOnlyRecursive(ConfReadingContext ctx, string dirName, ConfigurationFileFilter filter)
    {
      string[]
        files = Directory.GetFiles(dirName, filter.FileWildcard);
      foreach(string f in files)
      {
        ReadDependenciesOnly(ctx, f, filter);
      }
      string[]
        subdirs = Directory.GetDirectories(dirName);
      foreach(string s in subdirs)
      {
        ReadDependenciesOnlyRecursive(ctx, s, filter);
      }
    }

    /// <summary>
    /// Parses the file fully before the filter is applied, so a malformed file throws even when the
    /// filter would have excluded it. Excluded fragments are not added to the registry and do not
    /// contribute components to the context.
    /// </summary>
    private void ReadDependenciesOnly(ConfReadingContext ctx, string fileName, ConfigurationFileFilter filter)
    {
      FragmentDescription
        newFragment = ReadFragmentFileWithDependenciesOnly(ctx, fileName);

      if(!FilterHelper.PassesFilter(newFragment, filter))
      {
        return;
      }
      
      foreach(Component cai in newFragment.ContainedComponents)
      {
        cai.ContainingFragment = newFragment;
        // AddComponent overwrites earlier entries with the same name or type, so the last file
        // read wins for lookups by name or type.
        ctx.AddComponent(cai);
      }

      foreach(IDependencyInfo di in newFragment.Dependencies)
      {
        ((Component) di).ContainingFragment = newFragment;
      }

      newFragment.LoadState = FragmentLoadState.Dependencies;

      ctx.Registry.AddFragment(newFragment);

      foreach(Component cai in newFragment.ContainedComponents)
      {
        mLoader.RegisterAvailableComponent(cai);
      }

    }

    /// <summary>
    /// First-pass parse of a fragment file into a new FragmentDescription, with the context
    /// available to the mapper as its custom context.
    /// </summary>
    private static FragmentDescription ReadFragmentFileWithDependenciesOnly(ConfReadingContext ctx, string fileName)
    {
      Log<ConfigReader>.Debug("Reading frgx file (1st pass) '{0}'", fileName);

      // Together with InvertMatch, this filter scopes the pass to the ContainedComponents,
      // Dependencies and Info subtrees. local-name() keeps the match independent of namespace
      // prefixes.
      XPathNodeFilter
        filterDependenciesOnly = new XPathNodeFilter("(//*[local-name()='ContainedComponents']/descendant-or-self::node() | "+
                                                    " //*[local-name()='Dependencies']/descendant-or-self::node() | "+
                                                    " //*[local-name()='Info']/descendant-or-self::node())");
      filterDependenciesOnly.InvertMatch=true;

      XmlMapper
        xmlMapper = new XmlMapper();
      xmlMapper.CustomContext=ctx;
      
      
      XmlDocument
        xdoc = new XmlDocument();
      xdoc.Load(fileName);

      AddMapperNamespaces(xmlMapper, FragmentConfigfileNamespace, typeof(FragmentDescription));
      CheckDocumentNamespace(xdoc, FragmentConfigfileNamespace);
      
      FragmentDescription
        newFragment = null;
      try
      {
        newFragment = xmlMapper.ProcessXmlDoc(xdoc, filterDependenciesOnly, null) as FragmentDescription;
        if(newFragment == null)
        {
          Log<ConfigReader>.Error("XmlMapper returned null for {0}", fileName);
          // This exception is raised inside the try, so the catch below logs it again and wraps it
          // like any other parse error.
          throw new KernelException(string.Format(CultureInfo.InvariantCulture, "XmlMapper returned null"));
        }
      }
      catch(Exception e)
      {
        Log<ConfigReader>.Error(e, "ReadFragmentFile for {0} failed: {1}", fileName, e.Message);
        throw new KernelException(string.Format(CultureInfo.InvariantCulture, "Could not parse fragment file '"+fileName+"'. See inner exception for details"), e);
      }
      // Passes two and three reload the file from this absolute path, so they do not depend on the
      // current directory staying the same.
      newFragment.DescriptionFileUrl=Path.GetFullPath(fileName);
      
      return newFragment;
    }

    /// <summary>
    /// Checks that every dependency reference of every registered fragment resolves to at least one
    /// known component. It throws a plain Exception naming the reference if one does not, and then
    /// layers the fragments under a root with a null fragment.
    /// </summary>
    private static DependencyTree BuildDependencyTree(ConfReadingContext ctx)
    {
      List<FragmentDependencyMap>
        fdmaps = new List<FragmentDependencyMap>();

      foreach(FragmentDescription fd in ctx.Registry.Fragments)
      {
        List<IDependencyInfo>
          depInfo = new List<IDependencyInfo>(fd.Dependencies.Count);
        
        foreach(Component refSpec in fd.Dependencies)
        {
          ICollection<Component>
            resolvedComps = ResolveComponentReference(ctx, refSpec);
          
          if(resolvedComps==null || resolvedComps.Count==0)
          {
            throw new Exception("Could not resolve reference to component. "+refSpec);
          }
          // The unresolved reference itself is kept, not the components it resolved to;
          // ProcessHierachyLevel later matches it against contained components.
          depInfo.Add(refSpec);
        }
        fdmaps.Add(new FragmentDependencyMap(fd, depInfo));
      }

      DependencyTree
        root = new DependencyTree(null);

      ProcessHierachyLevel(root, fdmaps);
      
      return root;
    }

    /// <summary>
    /// Layers the fragments level by level. Fragments with no outstanding dependencies are placed
    /// under depTree, and references satisfied by their components are removed from the rest, which
    /// are then processed recursively. For example, if B references a component of A and C
    /// references one of B, level one holds A; removing A's matches leaves B free for the next
    /// level and C for the one after. If A and B reference each other, neither ever reaches zero
    /// and the exception lists both file paths.
    /// </summary>
    private static void ProcessHierachyLevel(DependencyTree depTree, List<FragmentDependencyMap> dependencies)
    {
      List<FragmentDependencyMap>
        fdmaps = dependencies.FindAll(
          delegate(FragmentDependencyMap cMap)
          {
            return cMap.Dependencies.Count==0;
          });
      
      // Fragments remain but none is free, so no further layering is possible.
      if(dependencies.Count > 0 && fdmaps.Count == 0)
      {
        System.Text.StringBuilder
          msg = new System.Text.StringBuilder("Can not solve dependencies. Maybe there are circular dependencies specified? The following fragments are unresolved: ");

        string[]
          names = new string[dependencies.Count];
        int
          i=0;
        
        foreach(ConfigReader.FragmentDependencyMap fdm in dependencies)
        {
          names[i++]=fdm.Fragment.DescriptionFileUrl;
        }
        msg.Append(String.Join(", ", names));
        
        throw new Exception(msg.ToString());
      }
      fdmaps.ForEach(
        delegate(FragmentDependencyMap cMap)
        {
          // The shared list is mutated, so a fragment placed here is never placed again by a
          // sibling's recursion.
          dependencies.Remove(cMap);
        });
      foreach(FragmentDependencyMap fdm in fdmaps)
      {
        DependencyTree
          dt = new DependencyTree(fdm.Fragment);
        dt.HierachyLevel = depTree.HierachyLevel+1;
        depTree.DependentFragments.Add(dt);
        // A reference is cleared only by a component of a fragment that has already been placed. A
        // fragment whose only reference points to its own component therefore never becomes free.
        foreach(FragmentDependencyMap dependent in dependencies)
        {
          foreach(Component contComp in fdm.Fragment.ContainedComponents)
          {
            dependent.Dependencies.RemoveAll(
              delegate(IDependencyInfo refSpec)
              {
                return contComp.MatchesReference(refSpec);
              });
          }
        }
      }
      foreach(FragmentDependencyMap fdm in fdmaps)
      {
        ProcessHierachyLevel(fdm.Fragment.DependentFragments, dependencies);
      }
    }

    /// <summary>
    /// Pairs a fragment with a working copy of its dependency references. The copy lets layering
    /// remove satisfied references without altering the fragment's own Dependencies list.
    /// </summary>
    internal class FragmentDependencyMap
    {
      public FragmentDependencyMap(FragmentDescription fragment, IEnumerable<IDependencyInfo> dependencies)
      {
        Fragment = fragment;
        Dependencies = new List<IDependencyInfo>(dependencies);
      }

      public FragmentDescription
        Fragment;

      public List<IDependencyInfo>
        Dependencies;
    }

    /// <summary>
    /// Replaces each fragment's reference specifications with one concrete component. It runs after
    /// BuildDependencyTree, which has already thrown for any reference that resolves to nothing, so
    /// ccs is never empty here.
    /// </summary>
    private static void RewriteDependencies(ConfReadingContext ctx)
    {
      foreach(FragmentDescription fd in ctx.Registry.Fragments)
      {
        List<IDependencyInfo>
          depInfo = new List<IDependencyInfo>(fd.Dependencies.Count);
        
        foreach(Component refSpec in fd.Dependencies)
        {
          ICollection<Component> 
            ccs =ResolveComponentReference(ctx, refSpec);
          
          int
            minHierachy =  int.MaxValue;
          
          Component
            bestFit = null;
          
          // If several components resolve, the one whose containing fragment has the lowest
          // hierarchy level wins, and ties keep the first found. For example, candidates at levels
          // 2 and 1 yield the level-1 component.
          foreach(Component c in ccs)
          {
            if(c.ContainingFragment.DependentFragments.HierachyLevel < minHierachy
              || bestFit == null)
            {
              bestFit = c;
              minHierachy = c.ContainingFragment.DependentFragments.HierachyLevel; 
            }
          }
          depInfo.Add(bestFit);
        }
        fd.Dependencies=depInfo;
      }
    }

    /// <summary>
    /// Second pass for one fragment and, recursively, its dependents. The LoadState guard makes a
    /// fragment reached by several paths load only once and skips fragments already at this stage.
    /// </summary>
    private static void ReadWoExtension(ConfReadingContext ctx, DependencyTree dependency)
    {
      FragmentDescription
        fragment = dependency.Fragment;

      if(fragment.LoadState >= FragmentLoadState.ExtensionPoints)
      {
        return;
      }

      IRegistry
        registry = ctx.Registry;

      // These three filters exclude content handled in other passes: extensions in pass three,
      // components and dependencies in pass one.
      DefaultNodeFilter
        nodeFilter = new DefaultNodeFilter("Extensions");
      DefaultNodeFilter
        nodeFilter2 = new DefaultNodeFilter("ContainedComponents");
      DefaultNodeFilter
        nodeFilter3 = new DefaultNodeFilter("Dependencies");
      
      XmlMapper
        xmlMapper = new XmlMapper();
      xmlMapper.CustomContext=ctx;

      xmlMapper.NodeFilters.Add(nodeFilter);
      xmlMapper.NodeFilters.Add(nodeFilter2);
      xmlMapper.NodeFilters.Add(nodeFilter3);

      XmlDocument
        xdoc = new XmlDocument();
      Log<ConfigReader>.Trace("Reading frgx file (2nd pass) '{0}'", fragment.DescriptionFileUrl);
      
      xdoc.Load(fragment.DescriptionFileUrl);
      AddMapperNamespaces(xmlMapper, FragmentConfigfileNamespace, typeof(FragmentDescription));
      CheckDocumentNamespace(xdoc, FragmentConfigfileNamespace);
      
      
      try
      {
        // Passing the existing fragment makes the mapper fill that object instead of creating a
        // new one.
        xmlMapper.ProcessXmlDoc(xdoc, null, fragment);
      }
      catch(Exception e)
      {
        throw new KernelException("Could not parse fragment file '"+fragment.DescriptionFileUrl+"'. See inner exception for details", e);
      }
      
      foreach(Assembly a in fragment.Assemblies)
      {
        a.ContainingFragment=fragment;
      }
      foreach(Assembly a in fragment.ResourceFiles)
      {
        a.ContainingFragment=fragment;
      }
      foreach(Component cai in fragment.ContainedComponents)
      {
        cai.ContainingFragment=fragment;
      }
      
      // Each extension point gets its owner before it is registered, because the registry needs it
      // to be available to the extension pass.
      foreach(ExtensionPoint ep in fragment.ExtensionPoints)
      {
        ep.ContainingFragment=fragment;
        registry.AddExtensionPoint(ep);
      }

      // The state is set before recursing, so a later visit through another path returns at the
      // guard.
      fragment.LoadState = FragmentLoadState.ExtensionPoints;
      
      foreach(DependencyTree dt in dependency.DependentFragments)
      {
        ReadWoExtension(ctx, dt);
      }
    }

    /// <summary>
    /// Third pass, with the same guard and recursion as ReadWoExtension. Extension elements are
    /// mapped with ExtensionNSResolver, which requires that each extension point referenced by an
    /// extension is already registered.
    /// </summary>
    private static void ReadExtensions(ConfReadingContext ctx, DependencyTree dependency)
    {
      FragmentDescription
        fragment = dependency.Fragment;

      if(fragment.LoadState >= FragmentLoadState.Extensions)
      {
        return;
      }

      // Together with InvertMatch, this scopes the pass to the Extensions subtree.
      XPathNodeFilter
        nodeFilter = new XPathNodeFilter("//*[local-name()='Extensions']/descendant-or-self::node()");
      nodeFilter.InvertMatch = true;

      string
        fileName = fragment.DescriptionFileUrl;
        
      
      XmlMapper
        xmlMapper = new XmlMapper();
      xmlMapper.CustomContext=ctx;
      xmlMapper.AddClassResolver(new ExtensionNSResolver());
      
      XmlDocument
        xdoc = new XmlDocument();
      Log<ConfigReader>.Trace("Reading frgx file (3rd pass) '{0}'", fileName);
      
      xdoc.Load(fileName);
      AddMapperNamespaces(xmlMapper, FragmentConfigfileNamespace, typeof(FragmentDescription));
      CheckDocumentNamespace(xdoc, FragmentConfigfileNamespace);

      try
      {
        xmlMapper.ProcessXmlDoc(xdoc, nodeFilter, fragment);
      }
      catch(Exception e)
      {
        throw new KernelException("Could not parse fragment file '"+fragment.DescriptionFileUrl+"'. See inner exception for details", e);
      }
      
      foreach(Extension extension in fragment.Extensions)
      {
        extension.ContainingFragment=fragment;
        ctx.Registry.AddExtension(extension);
      }

      fragment.LoadState = FragmentLoadState.Extensions;
      
      foreach(DependencyTree dt in dependency.DependentFragments)
      {
        ReadExtensions(ctx, dt);
      }
    }

    /// <summary>
    /// Maps both the empty XML namespace and the given one to the prototype type's CLR namespace
    /// and assembly, so files that lack the expected namespace still map.
    /// </summary>
    private static void AddMapperNamespaces(XmlMapper xmlMapper, string xmlNamespace, Type protoType)
    {
      xmlMapper.AddNamespace(string.Empty, protoType.Namespace, protoType.Assembly);
      xmlMapper.AddNamespace(xmlNamespace, protoType.Namespace, protoType.Assembly);
    }

    /// <summary>
    /// A null document or a missing root element throws. A wrong root namespace only logs a warning
    /// and parsing continues.
    /// </summary>
    private static void CheckDocumentNamespace(XmlDocument xdoc, string xmlNamespace)
    {
      if(xdoc == null || xdoc.DocumentElement == null)
      {
        throw new ArgumentNullException("xdoc");
      }
      if(xmlNamespace == null)
      {
        throw new ArgumentNullException("xmlNamespace");
      }
      if(xdoc.DocumentElement.NamespaceURI != xmlNamespace)
      {
        Log<ConfigReader>.Warn("XML file '{0}' has incorrect root namespace '{1}'. Expected '{2}'. Ignored to maintain compatibility with old versions.", xdoc.BaseURI, xdoc.DocumentElement.NamespaceURI, xmlNamespace);
      }
    }

    /// <summary>
    /// Resolves a reference by the first non-empty field, in the order Type, then Name, then
    /// Service. Type and Name yield at most one component; Service yields every component exposing
    /// it. An unknown value returns null, and a reference with none of the three throws
    /// ArgumentException.
    /// </summary>
    internal static ICollection<Component> ResolveComponentReference(ConfReadingContext ctx, Component refSpec)
    {
      if(! string.IsNullOrEmpty(refSpec.Type))
      {
        Component
          cai;
        if(ctx.ComponentsByTypeName.TryGetValue(refSpec.Type, out cai))
        {
          return new List<Component>(1){cai};
        }
        return null;
      }
      if(! string.IsNullOrEmpty(refSpec.Name))
      {
        Component
          cai;
        if(ctx.ComponentsByKernelKey.TryGetValue(refSpec.Name, out cai))
        {
          return new List<Component>(1){cai};
        }
        return null;
      }
      if(! string.IsNullOrEmpty(refSpec.Service))
      {
        ICollection<Component>
          resolvedComps = null;
        
        ctx.ComponentsByServiceName.TryGetValue(refSpec.Service, out resolvedComps);
        
        return resolvedComps;
      }
      throw new ArgumentException("Component reference does not contain a single reference", "refSpec");
    }
  }

  /// <summary>
  /// Lookup tables for the components read during one registration run, keyed by kernel key (Name),
  /// by type name and by exposed service name.
  /// </summary>
  internal class ConfReadingContext
  {
    private IKernel _kernel;
    public Dictionary<string, Component> ComponentsByKernelKey = new Dictionary<string, Component>();
    public Dictionary<string, Component> ComponentsByTypeName = new Dictionary<string, Component>();
    public Dictionary<string, ICollection<Component>> ComponentsByServiceName = new Dictionary<string, ICollection<Component>>();
    private DependencyTree _dependencyTree;

    public IKernel Kernel
    {
      get
      {
        return _kernel;
      }
    }

    public DependencyTree DependencyTree
    {
      get
      {
        return _dependencyTree;
      }
      set
      {
        _dependencyTree = value;
      }
    }

    /// <summary>
    /// Resolved from the kernel on every access, not cached in the context.
    /// </summary>
    public IRegistry Registry
    {
      get
      {
        return _kernel.Resolve<IRegistry>();
      }
    }

    public ConfReadingContext(IKernel kernel)
    {
      _kernel = kernel;
    }

    /// <summary>
    /// The Name and Type entries are overwritten on a duplicate key, while service entries
    /// accumulate, so one service can map to several components.
    /// </summary>
    public void AddComponent(Component cai)
    {
      ComponentsByKernelKey[cai.Name]=cai;
      ComponentsByTypeName[cai.Type]=cai;
      if(cai.ExposedServices != null)
      {
        foreach(string serviceName in cai.ExposedServices)
        {
          AddService(serviceName, cai);
        }
      }
    }

    /// <summary>
    /// Creates the list for a service on its first use.
    /// </summary>
    private void AddService(string serviceName, Component cai)
    {
      ICollection<Component>
        resVals = null;
      
      if(! ComponentsByServiceName.TryGetValue(serviceName, out resVals))
      {
        resVals = ComponentsByServiceName[serviceName] = new List<Component>();
      }
      
      resVals.Add(cai);
    }
  }

  /// <summary>
  /// A special IClassResolver used to resolve custom Node resolution classes used 
  /// for custom ContributesTo Resolver classes.
  /// </summary>
  internal class ExtensionNSResolver : IClassResolver
  {
    #region IClassResolver Members

    /// <summary>
    /// Handles only an Extension element whose parent is Extensions and returns null for any other
    /// node. It finds the extension point named by the "point" attribute, checks the point's
    /// namespace mapping and the node's namespace, loads the mapping's Handler type as an
    /// IClassResolver and delegates the resolution to it.
    /// </summary>
    public Type ResolveType(IParsingContext parentContext, XmlNode instanceNode)
    {
      if(instanceNode==null)
      {
        throw new ArgumentNullException("instanceNode");
      }
      if(parentContext==null)
      {
        throw new ArgumentNullException("parentContext");
      }
      if(parentContext.RelatedXmlElement.LocalName == "Extensions" && instanceNode.LocalName == "Extension")
      {
        string
          extPointName = instanceNode.Attributes["point"].Value;

        // The custom context is the ConfReadingContext that ReadExtensions set on the mapper.
        ConfReadingContext
          context = (ConfReadingContext) parentContext.CustomContext;


        string
          nameSpace = null;

        ExtensionPoint
          extPoint = context.Registry.GetExtensionPoint(extPointName);
        
        
        if(extPoint==null)
        {
          Log<ExtensionNSResolver>.Error("Error looking up extension point '{0}'. Throwing exception.", extPointName);
          throw new KernelException("Extension point '"+extPointName+"'not registered!");
        }
        else
        {
          nameSpace = extPoint.Namespace;
        }

        
        Namespace
          nsDesc = context.Registry.GetNamespaceMapping(nameSpace);
        
        if(nsDesc == null)
        {
          Log<ExtensionNSResolver>.Error("Error looking up namespace '{0}' for extension point '{1}'. Throwing exception.", nameSpace, extPointName);
          throw new KernelException("Namespace '"+nameSpace+"' not registered!");
        }
        // The extension element must be written in exactly the XML namespace declared by its
        // extension point.
        if(nameSpace != instanceNode.NamespaceURI)
        {
          Log<ExtensionNSResolver>.Error("Error looking up namespace '{0}' for extension point '{1}'. The xml node passed has the incorrect namespace '{2}'", nameSpace, extPointName, instanceNode.NamespaceURI);
          throw new KernelException(string.Format(CultureInfo.InvariantCulture, "Namespace '"+nameSpace+"' not registered!"));
        }

        Type
          resolverType = null;

        try
        {
          // The handler is first looked up among the assemblies already loaded. If it is not
          // found, the dynamic loader loads the component that contains it and the lookup is
          // retried once.
          resolverType = ResolveTypeFromAsms(nsDesc.Handler);
        }
        catch(TypeResolverException)
        {
          // Type not loaded - laod the dynamic kernel component that contains this type.
          try
          {
            IDynamicLoader
              loader = context.Kernel.Resolve<IDynamicLoader>("DynamicFragments.DynamicLoader");

            loader.LoadComponentByTypeName(nsDesc.Handler);

            resolverType = ResolveTypeFromAsms(nsDesc.Handler);
          }
          catch(Exception e2)
          {
            Log<ExtensionNSResolver>.Error("Error loading extension point config resolver '{0}'", nsDesc.Handler);
            throw new KernelException(string.Format(CultureInfo.InvariantCulture, "Error loading extension point config resolver."), e2);
          }
        }
        // The handler type needs a public parameterless constructor and must implement
        // IClassResolver.
        Object
          resObj = Activator.CreateInstance(resolverType);
        
        IClassResolver
          classResolver = resObj as IClassResolver;

        if(classResolver == null)
        {
          throw new KernelException(string.Format(CultureInfo.InvariantCulture, "Could not instantiate extension point config resolver Handler='{0}' Resolver='{1}' ResolvedAs='{2}'", nsDesc.Handler, resolverType.Name, resObj!=null?resObj.GetType().FullName:"null"));
        }
        try
        {
          //As we've got a custom class resolver, we'll need to use it to decode the URI as well - otherwise it'll throw an 'Unknown XML URI' execption.
          (parentContext.Deserializer as XmlMapper).AddClassResolver(parentContext, classResolver);
          return classResolver.ResolveType(parentContext, instanceNode);
        }
        catch(Exception e2)
        {
          Log<ExtensionNSResolver>.Error("Error using extension point class resolver '"+nsDesc.Handler+"'", e2);
          throw new KernelException(string.Format(CultureInfo.InvariantCulture, "Error using extension point class resolver '"+nsDesc.Handler+"'"), e2);
        }
      }
      return null;
    }

    /// <summary>
    /// This resolver maps no CLR types back to XML names, so both outputs are always null.
    /// </summary>
    public void MapType(Type type, out string xmlNamespace, out string xmlName)
    {
      xmlNamespace = null;
      xmlName = null;
    }

    #endregion

    /// <summary>
    /// Searches the assemblies loaded in the current AppDomain in their returned order and returns
    /// the first type with this full name. It throws TypeResolverException when there is no match,
    /// which ResolveType treats as the signal to load the handler dynamically.
    /// </summary>
    private static Type ResolveTypeFromAsms(string typeName)
    {
      foreach(System.Reflection.Assembly a in 
        AppDomain.CurrentDomain.GetAssemblies())
      {
        Type
          realType = a.GetType(typeName, false);
        if(realType != null)
        {
          return realType;
        }
      }
      throw new TypeResolverException(string.Format(CultureInfo.InvariantCulture, "Error while resolving XML class resolver: Could not find type '"+typeName+"' in list of loaded assemblies"));
    }
  }
}
