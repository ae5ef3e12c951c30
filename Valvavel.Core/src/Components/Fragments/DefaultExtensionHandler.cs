/*
 * Extension handler that resolves Extension elements to DefaultExtension, using that type's own
 * CLR namespace.
 */
using Valvavel.Core.Components.Fragments.Config;

namespace Valvavel.Core.Components.Fragments
{
	public class DefaultExtensionHandler : ExtensionHandlerBase
	{
		public DefaultExtensionHandler() : base(typeof(DefaultExtension))
		{
		}
	}
}
