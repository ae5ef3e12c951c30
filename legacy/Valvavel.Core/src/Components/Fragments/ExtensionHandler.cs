using System;

using Valvavel.Core.Common.XmlMapper;
using System.Xml;

namespace Valvavel.Core.Components.Fragments
{
  /// <summary>
  /// Summary description for ExtensionHandler.
  /// </summary>
  public class DefaultExtensionHandler : ExtensionHandlerBase
  {
    /// <summary>
    /// Resolves top-level extension elements to DefaultExtension and maps their XML namespace to
    /// the namespace and assembly of that type.
    /// </summary>
    public DefaultExtensionHandler() : base(typeof(DefaultExtension))
    {
    }
  }

  /// <summary>
  /// For XmlDeserializer:
  /// Resolve the element name to the toplevel class DefaultExtension
  /// </summary>
  public abstract class ExtensionHandlerBase : IClassResolver
  {
    private Type m_topExtensionType;
    private string m_defaultClrNamespace;

    protected Type TopExtensionType
    {
      get
      {
        return this.m_topExtensionType;
      }
    }

    protected string DefaultClrNamespace
    {
      get
      {
        return this.m_defaultClrNamespace;
      }
    }

    /// <summary>
    /// The CLR namespace of the top-level type is used as the default target for the element's XML
    /// namespace.
    /// </summary>
    protected ExtensionHandlerBase(Type topExtensionType)
      : this(topExtensionType, topExtensionType.Namespace)
    {
    }

    protected ExtensionHandlerBase(Type topExtensionType, string defaultClrNamespace)
    {
      this.m_topExtensionType = topExtensionType;
      this.m_defaultClrNamespace = defaultClrNamespace;
    }

    #region IClassResolver Members

    /// <summary>
    /// Returns a type only for an "Extension" element directly inside an "Extensions" element; for
    /// any other node it returns null.
    /// </summary>
    public Type ResolveType(IParsingContext parentContext, XmlNode instanceNode)
    {
      if (parentContext == null)
      {
        throw new ArgumentNullException("parentContext");
      }

      if (instanceNode == null)
      {
        throw new ArgumentNullException("instanceNode");
      }

      // Test whether we are parsing a toplevel extension - element must be named "Extension" 
      // and its parent element must be an "Extensions" element.
      if (instanceNode.ParentNode.LocalName == "Extensions" &&
          instanceNode.LocalName == "Extension")
      {
        // Registers the element's XML namespace with the deserializer so nested elements in that
        // namespace resolve to types in the default CLR namespace of the same assembly.
        parentContext.Deserializer.AddNamespace(instanceNode.NamespaceURI, this.m_defaultClrNamespace, this.m_topExtensionType.Assembly.FullName);
        return this.m_topExtensionType;
      }
      return null;
    }

    /// <summary>
    /// Serialization mapping is not provided; both outputs are always null.
    /// </summary>
    public void MapType(Type type, out string xmlNamespace, out string xmlName)
    {
      xmlNamespace = null;
      xmlName = null;
    }

    #endregion
  }
}
