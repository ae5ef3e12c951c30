/*
 * Extension handler tied to the MenuExtension type; all of its behaviour comes from
 * ExtensionHandlerBase.
 */
using Valvavel.Core.Components.Fragments.Config;
using Valvavel.Core.Components.Fragments;

namespace Valvavel.Core.Presentation.Fragments
{
    public class MenuExtensionHandler : ExtensionHandlerBase
    {
        public MenuExtensionHandler()
            : base(typeof(MenuExtension))
        {
        }
    }
}
