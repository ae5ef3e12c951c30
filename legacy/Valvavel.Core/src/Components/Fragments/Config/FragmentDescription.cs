using System;
using System.Diagnostics;
using System.Collections.Generic;

using Valvavel.Core.Common.XmlMapper;

namespace Valvavel.Core.Components.Fragments.Config
{
  /// <summary>
  /// Shown in the debugger by the file it was loaded from.
  /// </summary>
  [DebuggerDisplay("XmlFile = {DescriptionFileUrl}")]
  public class FragmentDescription
  {
    /// <summary>
    /// Store the URL from where we loaded this description file.
    /// It may be a file on the local harddisc or on a remote computer (http:// or smb:// or ...).
    /// </summary>
    private string _descriptionFileUrl = String.Empty;

    /// <summary>
    /// Set by the loader, not read from the XML.
    /// </summary>
    [DeserializerReadOnly]
    public string DescriptionFileUrl
    {
      set { _descriptionFileUrl = value; }
      get { return _descriptionFileUrl; }
    }

    /// <summary>
    /// Every collection and the Info start empty rather than null, so a package omitting a section
    /// still iterates cleanly.
    /// </summary>
    private Info _info = new Info();

    /// <summary>
    /// Gets or sets Info.
    /// </summary>
    public Info Info
    {
      set { _info = value; }
      get { return _info; }
    }

    private IList<Assembly> _assemblies = new List<Assembly>();
    /// <summary>
    /// Gets Assemblies.
    /// </summary>
    public IList<Assembly> Assemblies
    {
      set { _assemblies = value; }
      get { return _assemblies; }
    }

    /// <summary>
    /// Resource files reuse the Assembly description, so each has a name and resource base name.
    /// </summary>
    IList<Assembly> _resourceFiles = new List<Assembly>();
    /// <summary>
    /// Gets ResourceFiles.
    /// </summary>
    public IList<Assembly> ResourceFiles
    {
      set { _resourceFiles = value; }
      get { return _resourceFiles; }
    }
    

    private IList<Component> _containedComponents = new List<Component>();

    /// <summary>
    /// Gets or sets ContainedComponents.
    /// </summary>
    public IList<Component> ContainedComponents
    {
      set { _containedComponents = value; }
      get { return _containedComponents; }
    }

    private IList<IDependencyInfo> _dependencies = new List<IDependencyInfo>();
    /// <summary>
    /// Gets or sets Dependencies.
    /// </summary>
    public IList<IDependencyInfo> Dependencies
    {
      set { _dependencies = value; }
      get { return _dependencies; }
    }

    /// <summary>
    /// Filled in by dependency resolution, not by the XML.
    /// </summary>
    private DependencyTree _dependentFragments;
    /// <summary>
    /// For internal use.
    /// This property is the root node of a tree, representing the outcome of the 
    /// dependency resolution algorithm.
    /// </summary>
    [DeserializerReadOnly]
    public DependencyTree DependentFragments
    {
      set { _dependentFragments = value; }
      get { return _dependentFragments; }
    }

    private IList<ExtensionPoint> _extensionPoints = new List<ExtensionPoint>();
    /// <summary>
    /// Gets or sets ExtensionPoints.
    /// </summary>
    public IList<ExtensionPoint> ExtensionPoints
    {
      set { _extensionPoints = value; }
      get { return _extensionPoints; }
    }

    private IList<Extension> _extensions = new List<Extension>();
    /// <summary>
    /// Gets or sets Extensions.
    /// </summary>
    public IList<Extension> Extensions
    {
      set { _extensions = value; }
      get { return _extensions; }
    }

    /// <summary>
    /// Set by the loader during loading, not read from XML.
    /// </summary>
    private FragmentLoadState _loadState;
    /// <summary>
    /// Gets or sets LoadState.
    /// </summary>
    [DeserializerReadOnly]
    public FragmentLoadState LoadState
    {
      set { _loadState = value; }
      get { return _loadState; }
    }

    /// <summary>
    /// Each description starts as the root of its own dependency tree.
    /// </summary>
    public FragmentDescription()
    {
      DependentFragments = new DependencyTree(this);
    }
  }
}
