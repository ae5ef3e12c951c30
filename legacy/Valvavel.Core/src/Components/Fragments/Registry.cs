/*
 * Tracks the loaded fragment descriptions, the extension points they declare keyed by Id, and the
 * XML namespace mappings keyed by name. AddFragment registers each declared point, and
 * AddExtension then attaches extensions to those points, so a point must be registered before
 * anything extends it. A repeated point or namespace is ignored when it equals the stored one and
 * rejected when it differs.
 */
using System;
using System.Collections.Generic;
using Valvavel.Core.Components;
using Valvavel.Core.Common.XmlMapper;
using Valvavel.Core.Components.Util;
using System.Diagnostics;
using Valvavel.Core.Components.Model;
using Valvavel.Core.Components.Fragments.Config;

namespace Valvavel.Core.Components.Fragments
{
  /// Manages extension points across all known fragments
  [Singleton]
  class Registry : IRegistry
  {
    /// <summary>
    /// Currently known Fragments
    /// </summary>
    protected List<FragmentDescription> m_Fragments = new List<FragmentDescription>();
    
    /// The collection of extension points defined by all known fragments.
    /// The keys are extension type ID's.
    private Dictionary<string, ExtensionPoint> m_ExtensionPoints = new Dictionary<string, ExtensionPoint>();

    /// <summary>
    /// Holds the collection of all namespaces that have been loaded so far.
    /// The key is the name of the xml namespace.
    /// </summary>
    private Dictionary<string, Namespace> _namespaceMappings = new Dictionary<string, Namespace>();

    #region IRegistry Members

    public void AddFragment(FragmentDescription fragment)
    {
      // The fragment is listed before its points are checked, so it stays in Fragments even if one
      // of its points is rejected and throws.
      m_Fragments.Add(fragment);
      if (fragment.ExtensionPoints != null)
      {
        foreach (ExtensionPoint ep in fragment.ExtensionPoints)
        {
          AddExtensionPoint( ep );
        }
      }
    }

    /// <summary>
    /// Returns the internal list itself, so changes made by callers affect the registry.
    /// </summary>
    public ICollection<FragmentDescription> Fragments
    {
      get
      {
        return m_Fragments;
      }
    }

    public void AddExtensionPoint(ExtensionPoint ep)
    {
      if (ep.Id == null)
      {
        VALVAVEL.Core.Diagnostics.LoggingV4.Log<Registry>.Error("Extension point with Id=null is not allowed");
        throw new System.Exception("Extension point with Id=null is not allowed.");
      }
      // Lookup uses the dictionary's default case-sensitive comparer, while Equals ignores case.
      // As a result, "Foo" and "foo" are stored as two separate points and are never compared with
      // each other.
      if (m_ExtensionPoints.ContainsKey(ep.Id))
      {
        if (!m_ExtensionPoints[ep.Id].Equals(ep))
        {
          VALVAVEL.Core.Diagnostics.LoggingV4.Log<Registry>.Error(@"Multiple extension point defintion with different xmlNamespace encountered. '{0}'", ep.Id);
          throw new Exception("Multiple extension point defintion with different xmlNamespace encountered.");
        }
        // The first registered instance stays in place, so extensions added later attach to that
        // object and not to the duplicate.
        VALVAVEL.Core.Diagnostics.LoggingV4.Log<Registry>.Warn("Duplicate extension point declaration '{0}'. Ignored since xml namespaces match.", ep.Id);
        return;
      }
      VALVAVEL.Core.Diagnostics.LoggingV4.Log<Registry>.Debug("Added extension point '{0}'", ep.Id);
      m_ExtensionPoints[ep.Id] = ep;
    }

    public ExtensionPoint GetExtensionPoint(string id)
    {
      ExtensionPoint ret;
      if (m_ExtensionPoints.TryGetValue(id, out ret))
      {
        return ret;
      }
      else
      {
        return null;
      }
    }

    /// <summary>
    /// Returns the dictionary's live Values collection, so points added later show up in it.
    /// </summary>
    public ICollection<ExtensionPoint> ExtensionPoints
    {
      get
      {
        return m_ExtensionPoints.Values;
      }
    }

    /// <summary>
    /// Adds an extension to its ExtensionPoint.
    /// </summary>
    public void AddExtension(Extension extension)
    {
      // An unknown point yields null here, which is turned into a KeyNotFoundException.
      ExtensionPoint ep = GetExtensionPoint(extension.Point);
      if (null == ep)
      {
        throw new KeyNotFoundException("Extension '" + extension.Point + "' could not be extended: Not found.");
      }
      
      // The log call reads ContainingFragment from both the extension and the point, so both must
      // be set before an extension is added.
      VALVAVEL.Core.Diagnostics.LoggingV4.Log<Registry>.Debug("'{0}' adds extension to point '{1}' defined in '{2}'. ", extension.ContainingFragment.DescriptionFileUrl, ep.Id, ep.ContainingFragment.DescriptionFileUrl);
      ep.Extenders.Add(extension);
    }

    public void AddNamespaceMapping(Namespace nameSpace)
    {
      Namespace mappedNamespace;
      // Uses the stored namespace as the receiver of Equals, so its handler must end with the new
      // declaration's handler for the two to count as identical.
      if (_namespaceMappings.TryGetValue(nameSpace.Name, out mappedNamespace))
      {
        // Namespace already exists.
        if (!mappedNamespace.Equals(nameSpace))
        {
          // A name already mapped to a different schema or handler is rejected, and the first
          // mapping stays in place.
          throw new ArgumentException(@"The namespace '" + nameSpace.Name + @"' already exists, but with a different declaration.");
        }
        VALVAVEL.Core.Diagnostics.LoggingV4.Log<Registry>.Debug(@"The namespace '" + nameSpace.Name + @"' already exists with identical declaration. This is allowed and ignored.");
        return;
      }
      // Namespace does not exist yet, so add it.
      _namespaceMappings.Add(nameSpace.Name, nameSpace);
      VALVAVEL.Core.Diagnostics.LoggingV4.Log<Registry>.Debug(@"Adding extension namespace {0} with handler {1} and schema {2}", nameSpace.Name, nameSpace.Handler, nameSpace.Schema);
    }

    public Namespace GetNamespaceMapping(string nameSpace)
    {
      Namespace ret;
      // Returns null on a miss rather than throwing, like GetExtensionPoint.
      if (_namespaceMappings.TryGetValue(nameSpace, out ret))
      {
        return ret;
      }
      else
      {
        return null;
      }
    }

    public ICollection<Namespace> NamespaceMappings
    {
      get
      {
        return _namespaceMappings.Values;
      }
    }

    #endregion
  }
}
