using System;

using Valvavel.Core.Common.XmlMapper;

namespace Valvavel.Core.Components.Fragments.Config
{
  /// <summary>
  /// Summary description for Assemby.
  /// </summary>
  public class Assembly
  {
    private FragmentDescription _containingFragment;

    /// <summary>
    /// Gets or sets ContainingFragment.
    /// </summary>
    [DeserializerReadOnly]
    public FragmentDescription ContainingFragment
    {
      set { _containingFragment = value; }
      get { return _containingFragment; }
    }

    private string _name;

    /// <summary>
    /// Gets or sets Name.
    /// </summary>
    public string Name
    {
      set { _name = value; }
      get { return _name; }
    }
      
    private string _resourceBaseName = String.Empty;
    public string ResourceBaseName
    {
      get { return _resourceBaseName; }
      set { _resourceBaseName = value; }
    }
  }
}
