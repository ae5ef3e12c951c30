using System.Windows.Forms;

namespace Valvavel.Core.Presentation.UniversalDataBinding
{
    public partial class ControlBindingSubPropertyWrapper : Control
    {
        /// <summary>
        /// Adds nothing beyond the base Control disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
