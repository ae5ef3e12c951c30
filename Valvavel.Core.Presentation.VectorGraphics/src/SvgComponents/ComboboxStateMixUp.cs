using System;
using System.Windows.Forms;

namespace Valvavel.Core.Presentation.VectorGraphics.SvgComponents
{
    // The class to define the mixed up states
    public class ComboboxStateMixUp
    {
 
        /// <summary>
        /// Tracks only focus and enabled changes; mouse position never affects this state.
        /// </summary>
        private ComboboxStates _state;
        private Control _owner;

        public ComboboxStates State
        {
            get { return _state; }
        }

        // Constructor save the reference to the owner, hook the events
        public ComboboxStateMixUp(Control owner)
        {
            _owner = owner;
 
            // Hook into the control events
            owner.Enter += new EventHandler(OnEnter);
            owner.Leave += new EventHandler(OnLeave);
            owner.EnabledChanged += new EventHandler(OnEnabledChanged);
        }


        public void OnEnter(object sender, EventArgs e)
        {
            _state = ComboboxStates.Focused;
            // Make sure the control is redrawn in its new state
            _owner.Invalidate(_owner.ClientRectangle);
        }

        public void OnLeave(object sender, EventArgs e)
        {
            _state = ComboboxStates.Normal;
            // Make sure the control is redrawn in its new state
            _owner.Invalidate(_owner.ClientRectangle);
        }

        public void OnEnabledChanged(object sender, EventArgs e)
        {
            // Unlike Enter and Leave, this handler does not invalidate the owner.
            if (_owner.Enabled)
                _state = ComboboxStates.Normal;
            else
                _state = ComboboxStates.Disabled;

        }
    }
}
