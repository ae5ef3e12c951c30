/*
 * Describes one extension point: an Id inside a Namespace, the fragment that declares it, and the
 * extensions attached to it. Registry keys points by Id, uses Equals to decide whether a repeated
 * declaration is harmless, and appends each registered extension to Extenders.
 */
using System;
using System.Collections.Generic;

using Valvavel.Core.Common.XmlMapper;

namespace Valvavel.Core.Components.Fragments.Config
{
  /// <summary>
  /// Summary description for ExtensionPoint.
  /// </summary>
  public class ExtensionPoint : IEquatable<ExtensionPoint>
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

    private string _id;

    /// <summary>
    /// Gets or sets Id.
    /// </summary>
    public string Id
    {
      set { _id = value; }
      get { return _id; }
    }


    /// <summary>
    /// Starts empty. Registry.AddExtension appends each extension whose Point names this Id.
    /// </summary>
    private IList<Extension> _extenders = new List<Extension>();

    [DeserializerReadOnly]
    public IList<Extension> Extenders
    {
      set { _extenders = value; }
      get { return _extenders; }
    }

    private string _namespace;

    public string Namespace
    {
      get { return _namespace; }
      set { _namespace = value; }
    }

    #region IEquatable<ExtensionPoint> Members

    public bool Equals(ExtensionPoint other)
    {
      if (other == null)
      {
        return false;
      }

      // Equality depends only on Id and Namespace, compared case-insensitively under the invariant
      // culture. Extenders and ContainingFragment are ignored, so the same point declared by two
      // fragments counts as equal.
      if (this.Id.Equals(other.Id, StringComparison.InvariantCultureIgnoreCase) &&
          this.Namespace.Equals(other.Namespace, StringComparison.InvariantCultureIgnoreCase))
      {
        return true;
      }

      return false;
    }

    #endregion
  }
}
