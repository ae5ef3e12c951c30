using System;
using System.Collections.Generic;
using System.Reflection;

namespace Valvavel.Core.Common.XmlMapper
{
	/// <summary>
	/// Provides a TypeResolver based on a namespace and assembly name.
	/// </summary>
	public class TypeResolverService : ITypeResolverService
	{
		#region Fields (3) 

		// cache parsed assemblies and types so we don't have to find them everytime
		private static Dictionary<string, Type> _typeCache = new Dictionary<string, Type>();
		private static Dictionary<string, Assembly> _assemblyCache = new Dictionary<string, Assembly>();
		private static object _lock = new object();

		#endregion Fields 

		#region Methods (15) 
		// Public Methods (5) 

		/// <summary>
		/// Resolves the type name provided.
		/// </summary>
		/// <param name="context">The current serialization context.</param>
		/// <param name="typeName">The name of the type to resolve.</param>
		/// <param name="xmlNamespace">The referenced XmlNamespace.</param>
		/// <param name="namespaces">All of the possible namespaces to check. This is an out array of namespaces</param>
		/// <param name="ignoreCase">Indicates whether or not to ignore the case.</param>
		/// <returns>The resolved type or null if no type information was resolved.</returns>
		public virtual Type ResolveType(IParsingContext context, string typeName, string xmlNamespace, IList<NamespaceInfo> namespaces, bool ignoreCase)
		{
			if (String.IsNullOrEmpty(typeName))
				throw new ArgumentNullException("typeName");

			#region Code (26)

			Type type = null;

			// no namespaces defined - means no type was resolved
			if (namespaces != null)
			{
				// iterate through each namespace to find the type
				foreach (NamespaceInfo info in namespaces)
				{
					// type signature
					string actualName = info.NamespaceName + "." + typeName;
					// The key includes the assembly name, so the same type name from two
					// assemblies is cached separately.
					string hash = actualName + "; " + info.AssemblyName;

					// check for cached type
					Type temp = TypeGetFromCache(hash);
					// Misses are not cached, so an unresolved name is looked up in the assembly
					// again on every call.
					if (temp == null)
					{
						temp = GetAssembly(info).GetType(actualName, false, ignoreCase);
						
						// add to cache if found
						if (temp != null)
							TypeAddToCache(hash, temp);
					}

					// more than one type found which one do we pick?
					if (temp != null && type != null)
					{
						// Finding a type in more than one namespace is an error rather than a pick
						// of the first.
						throw new TypeResolverException(Res.String["TypeResolver.Error.MultipleTypes",
							typeName, temp.Namespace, type.Namespace]);
					}

					// type could be found
					if (temp != null)
						type = temp;

				}// end foreach
			}

			return type;
			#endregion Code 
		}
		// Private Methods (10) 

		private static Assembly GetAssembly(NamespaceInfo info)
		{
			// An assembly already on the NamespaceInfo is used directly and never cached.
			if (info.Assembly != null)
				return info.Assembly;

			try
			{
				Assembly result = AssemblyGetFromCache(info.AssemblyName);
				if (result != null)
					return result;

				// Names with a PublicKeyToken load strictly; other names use the partial-name
				// loader.
				if (IsFullName(info.AssemblyName))
					result = Assembly.Load(info.AssemblyName);
				else
					result = Assembly.LoadWithPartialName(info.AssemblyName);

				// Falls back to assemblies already loaded in the AppDomain, such as dynamic ones.
				if (result == null)
					result = GetAssemblyFromDomain(info);

				if (result == null)
					throw new TypeResolverException(Res.String["TypeResolver.Error.InvalidAssemblyName",
						info.AssemblyName]);

				AssemblyAddToCache(info.AssemblyName, result);
				return result;
			}
			catch (System.IO.FileLoadException e)
			{
				throw new TypeResolverException(Res.String["TypeResolver.Error.InvalidAssembly", info.AssemblyName, e.Message], e);
			}
			catch (System.BadImageFormatException e)
			{
				throw new TypeResolverException(Res.String["TypeResolver.Error.InvalidAssembly", info.AssemblyName, e.Message], e);
			}
		}

		private static Assembly GetAssemblyFromDomain(NamespaceInfo info)
		{
			foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (IsFullName(info.AssemblyName))
				{
					if (info.AssemblyName == asm.FullName)
						return asm;
				}
				else
				{
					if (info.AssemblyName == asm.GetName().Name)
						return asm;
				}
			}
			return null;
		}

		private static bool IsFullName(string assemblyName)
		{
			// A version or culture alone does not make a name full; only a PublicKeyToken does.
			if (assemblyName.Contains("PublicKeyToken="))
				return true;
			return false;
		}

		private static void TypeAddToCache(string hashValue, Type type)
		{
			lock (_lock)
			{
				_typeCache[hashValue] = type;
			}
		}

		private static void AssemblyAddToCache(string assemblyName, Assembly assembly)
		{
			lock (_lock)
			{
				_assemblyCache[assemblyName] = assembly;
			}
		}

		private static Type TypeGetFromCache(string hashValue)
		{
			lock (_lock)
			{
				Type result;
				if (_typeCache.TryGetValue(hashValue, out result))
					return result;

				return null;
			}
		}

		private static Assembly AssemblyGetFromCache(string assemblyName)
		{
			lock (_lock)
			{
				Assembly result;
				if (_assemblyCache.TryGetValue(assemblyName, out result))
					return result;

				return null;
			}
		}
		/// <summary>
		/// Clears the Type cache.
		/// </summary>
		public static void ClearTypeCache()
		{
			lock (_lock)
			{
				_typeCache.Clear();
			}
		}

		/// <summary>
		/// Clears the Assembly cache.
		/// </summary>
		public static void ClearAssemblyCache()
		{
			lock (_lock)
			{
				_assemblyCache.Clear();
			}
		}
		#endregion 
	}
}
