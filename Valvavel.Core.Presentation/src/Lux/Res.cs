/*
 * Looks up strings in the resource set named after this namespace plus ".Resources" in the
 * executing assembly; the deserializer uses them to build its error messages.
 */
using System.Reflection;
using System.Resources;
using System.Windows.Forms;

namespace Valvavel.Core.Presentation.Lux
{	
	internal static class Res
	{
        public static ResourceSpec String = new ResourceSpec(typeof(Res).Namespace + ".Resources", Assembly.GetExecutingAssembly());

		public class ResourceSpec
		{
			ResourceManager _strings;

			public ResourceSpec(string resFile, Assembly assemblyName)
			{
				_strings = new ResourceManager(resFile, assemblyName);
			}

			public string this[string resourceName]
			{
				get
				{
					string str = null;

					str = _strings.GetString(resourceName);
                
					if (str == null)
						return resourceName;
					else
						return str;
				}
			}

			public string this[string resourceName, params object[] args]
			{
				get
				{
					string fmt = null;

					fmt = _strings.GetString(resourceName);

					// A missing key returns the key text unformatted and drops the arguments.
					// Otherwise the string is formatted with the thread's current culture, so an
					// entry "{0}" with argument 5 yields "5".
					if (fmt == null)
						return resourceName;
					else
						return string.Format(System.Threading.Thread.CurrentThread.CurrentCulture, fmt, args);
				}
			}
		}
	}
}
