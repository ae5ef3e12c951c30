/*
 * Describes the XML namespaces that extensions may use. Each Namespace pairs a name with a schema
 * and a handler string, and Registry stores them by Name, using Equals to accept a repeated but
 * matching declaration.
 */
using System;
using System.Collections.Generic;

namespace Valvavel.Core.Components.Fragments.Config
{
  public class ExtensionNamespaces
  {
    private IList<Namespace> _namespaces;

    public IList<Namespace> Namespaces
    {
      get { return _namespaces; }
      set { _namespaces = value; }
    }
  }

  public class Namespace : IEquatable<Namespace>
  {
    private string _name;
    private string _schema;
    private string _handler;

    public string Name
    {
      get { return _name; }
      set { _name = value; }
    }

    public string Schema
    {
      get { return _schema; }
      set { _schema = value; }
    }

    public string Handler
    {
      get { return _handler; }
      set { _handler = value; }
    }

    #region IEquatable<Namespace> Members

    public bool Equals(Namespace other)
    {
      if (other == null)
      {
        return false;
      }

      // Name and Schema match when they are equal ignoring case. The handler test is a
      // case-sensitive suffix check, so "A.B.Handler" is equal to "Handler" but not the other way
      // round; the order of the two objects therefore matters.
      if (this.Name.Equals(other.Name, StringComparison.InvariantCultureIgnoreCase) &&
          this.Schema.Equals(other.Schema, StringComparison.InvariantCultureIgnoreCase) &&
          this.Handler.EndsWith(other.Handler, StringComparison.InvariantCulture))
      {
        return true;
      }
      return false;
    }

    #endregion
  }
}
