/*
 * Maps element names without an XML namespace to types in the namespaces of the default types, and
 * maps those types back to an empty namespace and their short name, so ResolveType and MapType
 * round-trip each other.
 */
using System;
using Valvavel.Core.Common.XmlMapper;
using System.Xml;

namespace Valvavel.Core.Common.Serializer
{
    public class DefaultClassResolver : IClassResolver
    {
        private Type[] defaultTypes = { typeof(Int32), typeof(System.Collections.ArrayList) };

        #region Public methods

        public virtual Type ResolveType(IParsingContext parentContext, XmlNode instanceNode)
        {
            if (instanceNode == null)
            {
                throw new ArgumentNullException("instanceNode");
            }

            if (String.IsNullOrEmpty(instanceNode.NamespaceURI))
            {
                foreach (Type type in defaultTypes)
                {
                    // Each default type only supplies a namespace: a node named "arraylist" tries
                    // "System.arraylist", then "System.Collections.arraylist", matched
                    // case-insensitively, with null rather than an exception on a miss.
                    Type result = Type.GetType(type.Namespace + "." + instanceNode.LocalName, false, true);
                    if (result != null)
                    {
                        return (result);
                    }
                }
            }

            return (null);
        }

        public virtual void MapType(Type type, out string xmlNamespace, out string xmlName)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            foreach (Type defaultType in defaultTypes)
            {
                // Any type in one of these namespaces matches, so System.String maps to name
                // "String" with namespace "".
                if (type.Namespace == defaultType.Namespace)
                {
                    xmlName = type.Name;
                    xmlNamespace = String.Empty;
                    return;
                }
            }

            // Null outputs mean this resolver has no mapping for the type.
            xmlName = null;
            xmlNamespace = null;
            return;
        }

        #endregion Public methods
    }
}
