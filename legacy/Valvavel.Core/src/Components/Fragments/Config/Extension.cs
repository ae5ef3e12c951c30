using Valvavel.Core.Common.XmlMapper;

namespace Valvavel.Core.Components.Fragments.Config
{
  /// <summary>
  /// Summary description for Extension.
  /// </summary>
  public abstract class Extension
  {
    /// <summary>
    /// Set by the loader; the registry reads it when logging an added extension.
    /// </summary>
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

    /// <summary>
    /// Id of the extension point this extends; it must match a registered point Id exactly.
    /// </summary>
    private string _point;

    /// <summary>
    /// Gets or sets PointId.
    /// </summary>
    public string Point
    {
      set { _point = value; }
      get { return _point; }
    }

    private ParameterCollection _parameters = new ParameterCollection();
    /// <summary>
    /// Read-only so the deserializer fills the existing collection instead of replacing it.
    /// </summary>
    public ParameterCollection Parameters
    {
      get { return _parameters; }
    }
  }
}
