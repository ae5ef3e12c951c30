/*
 * Holds the descriptive text of a fragment: its name, description, version, id, dependency group
 * and the people and organisation behind it. A FragmentDescription creates one by default and
 * exposes it through its Info property.
 */
using System;
using Valvavel.Core.Common.XmlMapper;


namespace Valvavel.Core.Components.Fragments.Config
{
  /// <summary>
  /// Summary description for Info.
  /// </summary>
  public class Info
  {
    /// <summary>
    /// Back reference to the owning fragment. Nothing in this class sets it, and
    /// FragmentDescription's constructor does not set it either, so it stays null until assigned
    /// from outside.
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
    /// Every string property here starts as String.Empty, so a description that leaves a value out
    /// still reads back as empty text rather than null.
    /// </summary>
    private string _friendlyName = String.Empty;

    public string FriendlyName
    {
      set { _friendlyName = value; }
      get { return _friendlyName; }
    }

    private string _description = String.Empty;

    public string Description
    {
      set { _description = value; }
      get { return _description; }
    }

    private string _version = String.Empty;

    public string Version
    {
      set { _version = value; }
      get { return _version; }
    }

    private string _id = String.Empty;

    public string Id
    {
      set { _id = value; }
      get { return _id; }
    }

    /// <summary>
    /// Held as plain text. Nothing in this class interprets or validates it.
    /// </summary>
    private string _dependencyGroup = String.Empty;

    public string DependencyGroup
    {
      set { _dependencyGroup = value; }
      get { return _dependencyGroup; }
    }

    private string _author = String.Empty;

    public string Author
    {
      set { _author = value; }
      get { return _author; }
    }

    private string _maintainer = String.Empty;

    public string Maintainer
    {
      set { _maintainer = value; }
      get { return _maintainer; }
    }

    private string _company = String.Empty;

    public string Company
    {
      set { _company = value; }
      get { return _company; }
    }
  }
}
