/*
 * Collects fragment descriptions and indexes their extension points by id and their namespace
 * mappings by name. AddFragment stores a fragment and passes each of its extension points to
 * AddExtensionPoint. AddExtension then attaches an extension to a point that must already be
 * registered, so a point's fragment has to be added before any fragment that extends it. Extension
 * points and namespaces follow the same duplicate rule: a repeat that is equal by Equals is
 * ignored, and a repeat that differs throws.
 */
using System.Collections.Generic;
using Valvavel.Core.Components.Fragments.Config;
using VALVAVEL.Core.Diagnostics.LoggingV4;
using Castle.Core;

namespace Valvavel.Core.Common.Fragments
{
    [Singleton]
    internal class Registry : IRegistry
    {
        protected List<FragmentDescription> m_Fragments = new List<FragmentDescription>();
        private Dictionary<string, ExtensionPoint> m_ExtensionPoints = new Dictionary<string, ExtensionPoint>();

        private Dictionary<string, Namespace> _namespaceMappings =
            new Dictionary<string, Namespace>();

        public Registry()
        {
        }

        public void AddFragment(FragmentDescription fragment)
        {
            m_Fragments.Add(fragment);
            // A fragment without extension points is still kept in the fragment list.
            if (fragment.ExtensionPoints != null)
            {
                foreach (ExtensionPoint point in fragment.ExtensionPoints)
                {
                    AddExtensionPoint(point);
                }
            }
        }

        #region Mock

        public ICollection<FragmentDescription> Fragments
        {
            // Returns the backing list itself, so items added through it skip AddFragment and
            // register no extension points.
            get { return m_Fragments; }
        }

        public void AddExtensionPoint(ExtensionPoint ep)
        {
            // Checked first because the id is the dictionary key, and Dictionary rejects a null
            // key.
            if (ep.Id == null)
            {
                Log<Registry>.Error("Extension point with Id=null is not allowed");
                throw new System.Exception(
                    "Extension point with Id=null is not allowed.");
            }

            // A repeated id is compared with ExtensionPoint.Equals. If equal, the first registered
            // instance stays and the new one is dropped with a warning. If not equal, the call
            // throws and nothing is stored.
            if (m_ExtensionPoints.ContainsKey(ep.Id))
            {
                if (!m_ExtensionPoints[ep.Id].Equals(ep))
                {
                    Log<Registry>.Error("Multiple extension point defintion with different xmlNamespace encountered. '{0}'", ep.Id);
                    throw new System.Exception(
                        "Multiple extension point defintion with different xmlNamespace encountered.");
                }
                else
                {
                    Log<Registry>.Warn(
                        "Duplicate extension point declaration '{0}'. Ignored since xml namespaces match.",
                        ep.Id);
                    return;
                }
            }
            Log<Registry>.Debug("Added extension point '{0}'", ep.Id);
            m_ExtensionPoints[ep.Id] = ep;
        }

        /// <summary>
        /// Gets an extension poiunt identified by id.
        /// </summary>
        /// <param name="id">Idetifier of the extension point.</param>
        /// <returns>The extension point or null if not found.</returns>
        public ExtensionPoint GetExtensionPoint(string id)
        {
            ExtensionPoint point;
            // Dictionary.TryGetValue throws ArgumentNullException for a null id, so a null id does
            // not return null here.
            if (!m_ExtensionPoints.TryGetValue(id, out point))
                return null;
            return point;
        }

        public ICollection<ExtensionPoint> ExtensionPoints
        {
            // The Values view is live, so it shows points registered after it was read.
            get { return m_ExtensionPoints.Values; }
        }

        public void AddExtension(Extension extension)
        {
            // extension.Point holds the id of the target point; an id not yet registered ends in
            // KeyNotFoundException.
            ExtensionPoint point = GetExtensionPoint(extension.Point);
            if (point == null)
            {
                throw new KeyNotFoundException("Extension '" + extension.Point +
                                               "' could not be extended: Not found.");
            }
            Log<Registry>.Debug("'{0}' adds extension to point '{1}' defined in '{2}'. ",
                                extension.ContainingFragment.DescriptionFileUrl,
                                point.Id,
                                point.ContainingFragment.DescriptionFileUrl);
            // Nothing checks for repeats here, so adding the same extension twice lists it twice
            // in Extenders.
            point.Extenders.Add(extension);
        }

        public void AddNamespaceMapping(Namespace nameSpace)
        {
            Namespace existingNamespace;
            // Namespaces are keyed by Name, and a repeat is handled like a repeated extension
            // point: an equal one is skipped and a differing one throws ArgumentException.
            if (_namespaceMappings.TryGetValue(nameSpace.Name, out existingNamespace))
            {
                if (
                    !existingNamespace.Equals(
                         nameSpace))
                {
                    throw new System.ArgumentException(
                        "The namespace '" + nameSpace.Name +
                        "' already exists, but with a different declaration.");
                }
                else
                {
                    Log<Registry>.Debug("The namespace '" + nameSpace.Name +
                                        "' already exists with identical declaration. This is allowed and ignored.");
                    return;
                }
            }
            // Add cannot hit a duplicate key here, because the lookup above has already returned
            // or thrown for an existing name.
            _namespaceMappings.Add(nameSpace.Name, nameSpace);
            Log<Registry>.Debug("Adding extension namespace {0} with handler {1} and schema {2}", nameSpace.Name,
                                nameSpace.Handler, nameSpace.Schema);
        }

        public Namespace GetNamespaceMapping(string nameSpace)
        {
            Namespace namespaceMapping;
            if (_namespaceMappings.TryGetValue(nameSpace, out namespaceMapping))
            {
                return namespaceMapping;
            }
            return null;
        }

        public ICollection<Namespace> NamespaceMappings
        {
            get { return _namespaceMappings.Values; }
        }

        #endregion
    }
}
