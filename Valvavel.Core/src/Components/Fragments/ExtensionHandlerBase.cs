/*
 * Resolves XML Extension elements to one fixed extension type for the deserializer. ResolveType
 * answers only for an Extension element directly inside an Extensions element, and before
 * returning the type it registers the element's XML namespace with the deserializer, mapped to the
 * default CLR namespace and the type's assembly.
 */
using System;
using System.Xml;

using Valvavel.Core.Common.XmlMapper;
using Valvavel.Core.Components.Fragments.Config;

namespace Valvavel.Core.Components.Fragments
{
	public abstract class ExtensionHandlerBase : IClassResolver
	{
		private Type m_topExtensionType;
		private string m_defaultClrNamespace;
		protected Type TopExtensionType { get { return m_topExtensionType; } }
		protected string DefaultClrNamespace { get { return m_defaultClrNamespace; } }

		/// <summary>
		/// Defaults the CLR namespace to the namespace of the extension type itself.
		/// </summary>
		protected ExtensionHandlerBase(Type topExtensionType) : this(topExtensionType, topExtensionType.Namespace) { }

		protected ExtensionHandlerBase(Type topExtensionType, string defaultClrNamespace)
		{
			m_topExtensionType = topExtensionType;
			m_defaultClrNamespace = defaultClrNamespace;
		}

		public Type ResolveType(IParsingContext parentContext, XmlNode instanceNode)
		{
			if (parentContext == null)
				throw new ArgumentNullException("parentContext");

			if (instanceNode == null)
				throw new ArgumentNullException("instanceNode");

			if (instanceNode.ParentNode.LocalName == "Extensions" && instanceNode.LocalName == "Extension")
			{
				parentContext.Deserializer.AddNamespace(instanceNode.NamespaceURI, m_defaultClrNamespace, m_topExtensionType.Assembly.FullName);
				return m_topExtensionType;
			}

			// Any other element, including an Extension not directly under Extensions, gets null
			// here, and MapType likewise sets both outputs to null.
			return null;
		}

		public void MapType(Type type, out string xmlNamespace, out string xmlName)
		{
			xmlNamespace = null;
			xmlName = null;
		}
	}
}
