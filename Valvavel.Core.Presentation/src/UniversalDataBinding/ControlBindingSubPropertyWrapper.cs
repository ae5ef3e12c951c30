using System.Windows.Forms;

namespace Valvavel.Core.Presentation.UniversalDataBinding
{
    public partial class ControlBindingSubPropertyWrapper : Control
    {
        /// <summary>
        /// Removes the Paint handler from the parent form, then disposes the base Control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && _parentForm != null)
            {
                _parentForm.Paint -= new PaintEventHandler(OnPaintParentForm);
                _parentForm = null;
            }
            base.Dispose(disposing);
        }
    }
}
