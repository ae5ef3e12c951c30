using System;
using System.Collections.Generic;
using System.Diagnostics;
using Valvavel.Core.Common.Utilities;
using Valvavel.Core.Common.XmlMapper;
using System.Globalization;

namespace Valvavel.Core.Components.Fragments.Config
{
  /// <summary>
  /// Summary description for Component.
  /// </summary>
  [DebuggerDisplay("name={Name}, type={Type}, service={Service}")]
  public class Component : IDependencyInfo
  {
    private FragmentDescription _containingFragment;
    private bool _loaded;
    private string _name;
    private string _type;
    private ComponentLifestyle _lifestyle;

    /// <summary>
    /// Gets or sets the fragment containing this component.
    /// </summary>
    [DeserializerReadOnly]
    public FragmentDescription ContainingFragment
    {
      set { _containingFragment = value; }
      get { return _containingFragment; }
    }

    /// <summary>
    /// Gets or sets whether this component has been loaded already.
    /// </summary>
    [DeserializerReadOnly]
    public bool Loaded
    {
      set { _loaded = value; }
      get { return _loaded; }
    }

    public string Name
    {
      set { _name = value; }
      get { return _name; }
    }

    /// <summary>
    /// Gets or sets the type-specification for this component.
    /// It must be up to managers to parse this string.
    /// </summary>
    public string Type
    {
      set { _type = value; }
      get { return _type; }
    }

    /// <summary>
    /// Gets or sets service.
    /// </summary>
    /// <remarks>
    /// Service the component provides. When multiple implementations exist for one service 
    /// this property must always be specified and has to be unique.
    /// Naming is used to locate a component by its name in the configuration section 
    /// (This is best to be in XML so it is not locked away in source code!). 
    /// Each component should have a type, which must include a fully-qualified type-name, 
    /// as well as its assembly name.
    /// </remarks>
    public string Service
    {
      set
      {
        // Service is an alias for the first exposed service; setting it replaces that entry
        // instead of adding another.
        if (ExposedServices.Count > 0)
        {
          // Replace existing service
          ExposedServices[0] = value;
        }
        else
        {
          ExposedServices.Add(value);
        }
      }
      get
      {
        if (ExposedServices.Count > 0)
        {
          return ExposedServices[0];
        }
        return null;
      }
    }

    private IList<string> _exposedServices = new List<string>();

    public IList<string> ExposedServices
    {
      get { return _exposedServices; }
      set { _exposedServices = value; }
    }

    private ParameterCollection _parameters = new ParameterCollection();

    public ParameterCollection Parameters
    {
      get { return _parameters; }
    }

    /// <summary>
    /// Gets or sets the lifestyle affecting component instances.
    /// </summary>
    public ComponentLifestyle Lifestyle
    {
      get { return _lifestyle; }
      set { _lifestyle = value; }
    }

    public override string ToString()
    {
      return String.Format(CultureInfo.InvariantCulture, "name={0}, type={1}, service={2}", Name, Type, Service);
    }

    #region IDependencyInfo Members

    /// <summary>
    /// A reference matches by type if it has one, else by name, else by any exposed service; a type
    /// or name match is exact, while a service match can accept any component offering that
    /// service.
    /// </summary>
    public bool MatchesReference(IDependencyInfo refSpec)
    {
      Component refComponent = refSpec as Component;
      if (refComponent == null)
      {
        return false;
      }
      // Important: Every reference may have either specified a type name, or a service, or a name. At least one of this is 
      // definitely set. All non ambiguous methods to refere to fragments
      // The order is important, since only if 'Type' or 'Name' match,
      // we are sure that the component instance on both side is exact similar (or in case of name, the same).
      // A service reference on the other hand could also match another component, that was made for this exact purpose: Being
      // the service's implementation.
      if (!String.IsNullOrEmpty(refComponent.Type))
      {
        // A type is clear in its meaning.
        return this.Type == refComponent.Type;
      }
      if (!String.IsNullOrEmpty(refComponent.Name))
      {
        // A name is clear in its meaning.
        return this.Name == refComponent.Name;
      }
      if (!String.IsNullOrEmpty(refComponent.Service))
      {
        // Only a service is specified. In this case, we want to catch components that specify alternative service names.
        return ExposedServices.Contains(refComponent.Service);
      }
      // A reference with no type, name or service cannot match anything, so it is rejected.
      throw new ArgumentException("Component reference does not contain a single reference", "refSpec");
    }

    #endregion
  }
}
