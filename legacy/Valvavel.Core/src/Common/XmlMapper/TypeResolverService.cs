namespace Valvavel.Core.Common.XmlMapper {
	using System;
	using System.IO;
	using System.Reflection;
	using System.Collections.Generic;

	/// <summary>	
	/// Implementation of ITypeResolverService which gets the type list directly from the assemblies	
	/// </summary>	
	public class TypeResolverService : ITypeResolverService {
		
		static Dictionary<string, Type> _typeCache = new Dictionary<string, Type>();
		static Dictionary<string, Assembly> _assemblyCache = new Dictionary<string, Assembly>();
		static object _lock = new object();

		/// <summary>	
		/// Resolves a type name to a .NET type	
		/// </summary>	
		/// <param name="context">Parsing context</param>	
		/// <param name="typeName">Type name to resolve</param>	
		/// <param name="xmlNamespace">Xml namespace for the type</param>	
		/// <param name="namespaces">List of namespaces to search in to resolve the type</param>	
		/// <param name="ignoreCase">Should the comparison be case sensitive.</param>	
		/// <exception cref="TypeResolverException">More than one type are found with the same name in the namespaces provided, null if the type cannot be found</exception>	
		/// <returns>Resolved type</returns>	
		public virtual Type ResolveType(IParsingContext context, string typeName, string xmlNamespace, IList<NamespaceInfo> namespaces, bool ignoreCase) {
			if (String.IsNullOrEmpty(typeName)) {
				throw new ArgumentNullException("typeName");
			}
			Type result = null;
			if (namespaces != null) {
				// First resolve the type
				foreach (NamespaceInfo ns in namespaces) {
					// Keys include the assembly name, so the same full type name in two assemblies
					// is cached twice.
					string key = ns.NamespaceName + "." + typeName;
					string cacheKey = key + "; " + ns.AssemblyName;
					Type returnType = TypeGetFromCache(cacheKey);
					if (returnType == null) {
						Assembly assembly = GetAssembly(ns);
						// Only found types are cached, so a miss is looked up again in the
						// assembly on every call.
						returnType = assembly.GetType(key, false, ignoreCase);
						if (returnType != null) {
							TypeAddToCache(cacheKey, returnType);
						}
					}
					// Finding the name in more than one namespace is an error, not a choice of the
					// first; no match at all returns null.
					if (returnType != null && result != null) {
						throw new TypeResolverException(Res.String["TypeResolver.Error.MultipleTypes", typeName, returnType.Namespace, result.Namespace]);
					}
					if (returnType != null) {
						result = returnType;
					}
				}				
			}
			return result;
		}

		private static Assembly GetAssembly(NamespaceInfo info) {
			// An assembly set on the namespace info wins and is never cached.
			if (info.Assembly != null) {
				return info.Assembly;
			}
			// Then do it from the CurrentAssemblyCache
			try {
				Assembly assembly = AssemblyGetFromCache(info.AssemblyName);
				if (assembly != null) {
					return assembly;
				}
				// Finally default back to loading by assembly name only
				if (IsFullName(info.AssemblyName)) {
					assembly = Assembly.Load(info.AssemblyName);
				}
				else {
					assembly = Assembly.LoadWithPartialName(info.AssemblyName);
				}
				if (assembly == null) {
					// Only reached when loading gave null; then the names of assemblies already
					// loaded are compared, full name or simple name to match the load.
					assembly = GetAssemblyFromDomain(info);
				}
				if (assembly == null) {
					throw new TypeResolverException(Res.String["TypeResolver.Error.InvalidAssemblyName", info.AssemblyName]);
				}
				AssemblyAddToCache(info.AssemblyName, assembly);
				return assembly;
			}
			catch (FileLoadException ex) {
				throw new TypeResolverException(Res.String["TypeResolver.Error.InvalidAssembly", info.AssemblyName, ex.Message], ex);
			}
			catch (BadImageFormatException ex) {
				throw new TypeResolverException(Res.String["TypeResolver.Error.InvalidAssembly", info.AssemblyName, ex.Message], ex);
			}
		}

		/// <summary>	
		/// Method used to retrieve an assembly from the current AppDomain.      
		/// </summary>	
		/// <param name="info">Assembly name</param>	
		/// <returns>Assembly object if found, otherwise null.</returns>	
		private static Assembly GetAssemblyFromDomain(NamespaceInfo info) {
			// Try to fid a matching assembly from current domain
			foreach (Assembly currentAssembly in AppDomain.CurrentDomain.GetAssemblies()) {
				if (IsFullName(info.AssemblyName)) {
					if (info.AssemblyName == currentAssembly.FullName)
						return currentAssembly;
				} 
				else {
					if (info.AssemblyName == currentAssembly.GetName().Name)
						return currentAssembly;
				}
			}
			return null;
		}

		private static bool IsFullName(string assemblyName) {
			// Overly simplified check; the only way to check is to try to load the assembly,
			// but we don't want to do that since we are caching them
			if (assemblyName.Contains("PublicKeyToken=")) {
				return true;
			}
			return false;
		}

		private static void TypeAddToCache(string hashValue, Type type) {
			// One lock guards both caches, so clears and lookups on either serialise with each
			// other.
			lock (_lock) { 
				_typeCache[hashValue] = type;
			}
		}

		private static void AssemblyAddToCache(string assemblyName, Assembly assembly) {
			lock (_lock) { 
				_assemblyCache[assemblyName] = assembly;
			}
		}

		private static Type TypeGetFromCache(string hashValue) {
			lock (_lock) { 
				Type returnType;
				if (_typeCache.TryGetValue(hashValue, out returnType)) {
					return returnType;
				}
				return null;
			}
		}
		
		private static Assembly AssemblyGetFromCache(string assemblyName) {
			lock (_lock) { 
				Assembly returnType;
				if (_assemblyCache.TryGetValue(assemblyName, out returnType)) {
					return returnType;
				}
				return null;
			}
		}

		/// <summary>
		/// Clear the Type Cache		
		/// </summary>
		/// <remarks>
		/// This should be used pretty much if you are changing the assemblies in which you are looking up the types
		/// </remarks>
		public static void ClearTypeCache() {
			lock (_lock) { 
				_typeCache.Clear();
			}
		}

		/// <summary>
		/// Clear the Assembly Cache		
		/// </summary>
		/// <remarks>
		/// This should be used pretty much if you are changing the assemblies you have cached.
		/// </remarks>
		public static void ClearAssemblyCache() {
			lock (_lock) { 
				_assemblyCache.Clear();
			}
		}
		
	}
}
