namespace Valvavel.Core.Common.XmlMapper {
	using System;
	using System.Resources;
	using System.Reflection;
	using System.Threading;

	/// <summary>	
	/// Resources used internaly	
	/// </summary>	
	internal static class Res {
		
		/// <summary>	
		/// String resources
		/// </summary>	
		public static readonly ResourceSpec String = new ResourceSpec("Valvavel.Core.v4.XmlMapper.Resources", Assembly.GetExecutingAssembly());

		/// <summary>	
		/// Describes a Resource file
		/// </summary>	
		public class ResourceSpec {
			private ResourceManager _strings;

			/// <summary>	
			/// Default resource spec constructor
			/// </summary>	
			/// <param name="resFile">Resource file location</param>	
			public ResourceSpec(string resFile, Assembly assemblyName) {
				_strings = new ResourceManager(resFile, assemblyName);
			}
			
			/// <summary>	
			/// String resource
			/// </summary>	
			/// <param name="resourceName">The resource name in the resource file</param>	
			/// <returns>The localized string</returns>	
			public string this[string resourceName] {
				// A missing resource returns the key itself, so callers always get text, never
				// null.
				get {
					string resource = null;
					resource = _strings.GetString(resourceName);
					if (resource != null) {
						return resource;
					}
					return resourceName;
				}
			}
			
			/// <summary>	
			/// Formatted string resource
			/// </summary>	
			/// <param name="resourceName">The resource name in the resource file</param>	
			/// <param name="args">Arguments to use to format the string resource</param>	
			/// <returns>The localized formated string resource</returns>	
			public string this[string resourceName, params object[] args] {
				get {
					string resource = null;
					resource = _strings.GetString(resourceName);
					if (resource != null) {
						// Formatting uses the thread's current culture, unlike the invariant
						// parsing of values. A missing resource returns the bare key with the
						// arguments dropped.
						return string.Format(Thread.CurrentThread.CurrentCulture, resource, args);
					}
					return resourceName;
				}
			}
		}
	}
}
