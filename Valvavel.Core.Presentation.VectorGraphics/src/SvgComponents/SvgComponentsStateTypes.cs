using System;

namespace Valvavel.Core.Presentation.VectorGraphics.SvgComponents
{
    /// <summary>
    /// Button states; a skin names its groups "_Button_" + member name, and the value indexes the
    /// control's six image slots.
    /// </summary>
    public enum ButtonStates
    {
        Normal = 0,
        NormalUnderMouse = 1,
        Focused = 2,
        FocusedUnderMouse = 3,
        Pressed = 4,
        Disabled = 5
    }

    /// <summary>
    /// Drop-down list states; the value indexes the three state masks ("_ComboStateMask_" + name).
    /// </summary>
    public enum ComboboxStates
    {
        Normal = 0,
        Focused = 1,
        Disabled = 2
    }

    /// <summary>
    /// Navigation item states, in the order of the NCItem_Normal, NCItem_Modified and
    /// NCItem_Unmodified pictures.
    /// </summary>
    public enum ItemStates
    {
        Normal = 0,
        Modified = 1,
        Unmodified = 2
    }

    /// <summary>
    /// Drawing states; SvgComponentsStates.SvgDrawStateStr holds their names in this order.
    /// </summary>
    public enum SvgDrawState
    {
        Normal = 0,
        Hot = 1,
        Pressed = 2,
        Disabled = 3
    }

    public class SvgRadioListCheckedChangedEventArgs : EventArgs
    {
        private SvgRadioButton _CheckedItem;

        public SvgRadioButton CheckedButton
        {
            get { return _CheckedItem; }
        }

        public SvgRadioListCheckedChangedEventArgs(SvgRadioButton checkedItem)
        {
            _CheckedItem = checkedItem;
        }
    }
}
