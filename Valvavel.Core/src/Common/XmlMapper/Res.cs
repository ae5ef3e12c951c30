using System;
using System.Reflection;
using System.Resources;
using System.Threading;

namespace Valvavel.Core.Common.XmlMapper
{
/// <summary>
/// Resource Helper
/// </summary>
internal static class Res
{
    /// <summary>
    /// Resource file specification object.
    /// </summary>
    public static ResourceSpec String = new ResourceSpec(typeof(Res).Namespace + ".Resources", Assembly.GetExecutingAssembly());

    /// <summary>
    /// This class encapsulates locating resources from a particular format and 
    /// from a particular assembly.
    /// </summary>
    public class ResourceSpec
    {
        private ResourceManager _strings;

        public ResourceSpec(string resFile, Assembly assemblyName)
        {
            _strings = new ResourceManager(resFile, assemblyName);
        }

        /// <summary>
        /// Access to a resource item in the resource file. This method uses the current culture.
        /// </summary>
		public string this[string resourceName]
		{
			get 
			{
				string res = null;
				res = _strings.GetString(resourceName);

				// A missing resource yields the key itself, so lookups never return null.
				if (res == null)
				{
					return resourceName;
				}
				else
				{
					return res;
				}
			}
		}

		/// <summary>
        /// Access to a resource item in the resource file. Format string parameters
        /// are replaced with the supplied arguments.
        /// This method uses the current culture.
        /// </summary>
        public string this[string resourceName, params object[] args]
        {
            get
            {
                string res = null;
                res = _strings.GetString(resourceName);

                if (res == null)
                {
					// The arguments are dropped when the resource is missing; only the key is
					// returned.
					return resourceName;
                }
                else
                {
                    // The format uses the current thread's culture, so numbers and dates in
                    // messages follow the caller's locale.
                    return string.Format(Thread.CurrentThread.CurrentCulture, res, args);
                }
            }
        }
    }
}
}
