using System;
using System.Globalization;
using System.Reflection;
using System.Xml;
using Valvavel.Core.Common.XmlMapper;
using VALVAVEL.Core.Diagnostics;
using Valvavel.Core.Components.Fragments.Config;
using Valvavel.Core.Components.Fragments.Config.Impl;

namespace Valvavel.Core.Components.Fragments
{
	/// <summary>
	/// Maps an Xml document to <see cref="Valvavel.Core.Components.Fragments.Config.Impl.ComponentConf"/> nodes 
	/// and also to extension nodes. In the latter case <see cref="IExtensionNode"/> objects are created.
	/// </summary>
	class ExtensionNSResolver : IClassResolver
	{
		#region IClassResolver Members

		/// <see cref="IClassResolver.ResolveType"/>.
		public Type ResolveType(IParsingContext parentContext, XmlNode instanceNode)
		{
			if (instanceNode == null) throw new ArgumentNullException("instanceNode");
			if (parentContext == null) throw new ArgumentNullException("parentContext");

			#region Whether it is an extension node
			// Only an "Extension" element directly under "Extensions" is handled here; for any
			// other node this resolver returns null so other resolvers can try it.
			if ((parentContext.RelatedXmlElement.LocalName == "Extensions") &&
				(instanceNode.LocalName == "Extension"))
			#endregion
			{
				// it needs to be resolved to a subclass of IConfExtension
				string point = instanceNode.Attributes["point"].Value;
				// Assumes the parsing context carries a ConfReadingContext; any other custom
				// context fails this cast.
				var context = (ConfReadingContext)parentContext.CustomContext;

				string nsURI = null;
				{
					#region Extension point
					// The extension point gives the namespace URI, and that namespace in turn
					// names the handler type.
					ExtensionPoint ep = context.Registry.GetExtensionPoint(point);
					if (ep == null)
					{
						LoggingV4.Log<ExtensionNSResolver>.Error("Error looking up extension point '{0}'. Throwing exception.", point);
						throw new KernelException("Extension point '" + point + "'not registered!");
					}
					nsURI = ep.Namespace;
					#endregion
					#region Namespace
					Namespace ns = context.Registry.GetNamespaceMapping(nsURI);
					if (ns == null)
					{
						LoggingV4.Log<ExtensionNSResolver>.Error("Error looking up namespace '{0}' for extension point '{1}'. Throwing exception.", nsURI, point);
						throw new KernelException("Namespace '" + nsURI + "' not registered!");
					}
					// The namespace is registered but the node uses a different one, so the node
					// would be read by the wrong resolver.
					if (nsURI != instanceNode.NamespaceURI)
					{
						LoggingV4.Log<ExtensionNSResolver>.Error("Error looking up namespace '{0}' for extension point '{1}'. The xml node passed has the incorrect namespace '{2}'", nsURI, point, instanceNode.NamespaceURI);
						throw new KernelException(string.Format(CultureInfo.InvariantCulture, "Namespace '" + nsURI + "' not registered!"));
					}
					#endregion
					#region Load handler type

					Type rootHandlerType = null;
					try
					{
						// The handler type may live in an assembly that has not been loaded yet,
						// which shows up here as a TypeResolverException.
						rootHandlerType = ResolveTypeFromAsms(ns.Handler);
					}
					catch (TypeResolverException)
					{
						// type hasn't been loaded yet, 
						try
						{
							// look for the DynamicLoader in the kernel
							var loader = (IDynamicLoader)context.Kernel[DynamicFragmentsFacility.DynamicLoaderKey];

							// load it by type name
							loader.LoadComponentByTypeName(ns.Handler);
							// Looked up again because loading the component may bring its assembly
							// into the AppDomain; if it is still missing, the outer catch wraps
							// the failure.
							rootHandlerType = ResolveTypeFromAsms(ns.Handler);
						}
						catch (Exception ex)
						{
							LoggingV4.Log<ExtensionNSResolver>.Error("Error loading extension point config resolver '{0}'", ns.Handler);
							throw new KernelException(string.Format(CultureInfo.InvariantCulture, 
								"Error loading extension point config resolver."), ex);
						}
					}

					#endregion
					#region Create instance

					// Needs a public parameterless constructor; a type that does not implement
					// IClassResolver becomes null and is rejected below.
					IClassResolver handlerResolver = 
						Activator.CreateInstance(rootHandlerType)
						as IClassResolver;
					if (handlerResolver == null)
					{
						throw new KernelException(string.Format(
							CultureInfo.InvariantCulture, 
							"Could not instantiate extension point config resolver '{0}'",
							ns.Handler));
					}
					
					#endregion

					// delegate resolution to appropriate resolver
					try
					{
						(parentContext.Deserializer as Common.XmlMapper.XmlMapper).AddClassResolver(parentContext, handlerResolver);
						// Registered with the mapper first, so the handler also resolves the
						// nested nodes of this extension and not just this node.
						return handlerResolver.ResolveType(parentContext, instanceNode);
					}
					catch (Exception ex)
					{
						LoggingV4.Log<ExtensionNSResolver>.Error("Error using extension point class resolver '" + ns.Handler + "'", ex);
						throw new KernelException(string.Format(CultureInfo.InvariantCulture, 
							"Error using extension point class resolver '" + ns.Handler + "'"), ex);
					}
				}
			}

			// Null tells the caller that this resolver does not own the node.
			return null;
		}

		/// <see cref="IClassResolver.MapType"/>.
		public void MapType(Type type, out string xmlNamespace, out string xmlName)
		{
			// Only reading is supported; nulls mean no mapping from type back to XML.
			xmlNamespace = null;
			xmlName = null;
		}
		#endregion

		#region Private Statics

		/// <summary>
		/// Loops <see cref="AppDomain.GetAssemblies()"/> by <see cref="AppDomain.CurrentDomain"/>
		/// until the requested type name is found.
		/// </summary>
		/// <param name="typeName">Class name (full) to look for.</param>
		/// <returns>Type object we were looking for.</returns>
		/// <exception cref="TypeResolverException">If type wasn't found.</exception>
		private static Type ResolveTypeFromAsms(string typeName)
		{
			// Only assemblies already loaded are searched, and nothing is loaded from disk here.
			Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();

			foreach (Assembly asm in assemblies)
			{
				// The first loaded assembly that defines the name wins, so duplicate full names
				// across assemblies resolve in load order.
				Type result = asm.GetType(typeName, false);
				if (result != null)
				{
					return result;
				}
			}

			// throw exception if it didn't find it
			throw new TypeResolverException(string.Format(CultureInfo.InvariantCulture, 
				"Error while resolving XML class resolver: Could not find type '" + typeName + "' in list of loaded assemblies"));
		}
		#endregion
	}
}
