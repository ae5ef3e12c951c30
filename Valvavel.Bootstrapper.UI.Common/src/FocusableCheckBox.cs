using System.Windows.Controls;

namespace Valvavel.Bootstrapper.UI.Common
{
    /// <summary>
    /// A check box that takes the keyboard focus when it is clicked.
    /// </summary>
    public class FocusableCheckBox : CheckBox
    {
        public FocusableCheckBox()
        {
            Focusable = true;
        }

        protected override void OnClick()
        {
            Focus();
            base.OnClick();
        }
    }
}
