/*
 * Register adds this facility to the kernel, and Init, the facility's setup hook, registers the
 * three menu-extender types as components under fixed names. Both methods cast to the
 * Valvavel.Core.Common.Kernel subtype, so any other IKernel implementation fails with
 * InvalidCastException.
 */
using System;
using Valvavel.Core.Common;
using Castle.MicroKernel.Facilities;
using Castle.MicroKernel;

namespace Valvavel.Core.Presentation.Fragments
{
    public class GuiFragmentsFacility : AbstractFacility
    {
        public static void Register(IKernel kernel)
        {
            // A null kernel is rejected before the cast so the caller gets ArgumentNullException
            // rather than a null reference error.
            if (kernel == null)
                throw new ArgumentNullException("kernel");
            ((Valvavel.Core.Common.Kernel)kernel).AddFacility<GuiFragmentsFacility>();
        }

        protected override void Init()
        {
            ((Valvavel.Core.Common.Kernel)Kernel).AddComponent("DynamicFragments.MenuExtender", typeof(MenuExtender));
            ((Valvavel.Core.Common.Kernel)Kernel).AddComponent("DynamicFragments.ToolStripMenuExtender", typeof(ToolStripMenuExtender));
            ((Valvavel.Core.Common.Kernel)Kernel).AddComponent("DynamicFragments.WindowsFormsMenuExtender", typeof(WindowsFormsMenuExtender));
        }
    }
}
