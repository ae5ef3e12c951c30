using System;
using System.Drawing;
using System.Windows.Forms;

namespace Valvavel.Core.Presentation.VectorGraphics.SvgComponents
{
    // The class to define the mixed up states
    public class ButtonStateMixUp
    {
 
        /// <summary>
        /// Changes only inside the handlers below. Only mouse-up and Space release repaint; other
        /// transitions rely on the owner repainting itself.
        /// </summary>
        private ButtonStates _state;
        private Control _owner;

        public ButtonStates State
        {
            get { return _state; }
        }

        // Constructor save the reference to the owner, hook the events
        public ButtonStateMixUp(Control owner)
        {
            // Handlers are subscribed and never removed, so this object stays reachable as long as
            // the owner does.
            _owner = owner;

            // Hook into the control events
            owner.MouseMove += new MouseEventHandler(OnMouseMove);
            owner.MouseEnter += new EventHandler(OnMouseEnter);
            owner.MouseLeave += new EventHandler(OnMouseLeave);
            owner.MouseDown += new MouseEventHandler(OnMouseDown);
            owner.MouseUp += new MouseEventHandler(OnMouseUp);
            owner.Enter += new EventHandler(OnEnter);
            owner.Leave += new EventHandler(OnLeave);
            owner.KeyDown += new KeyEventHandler(OnKeyDown);
            owner.KeyUp += new KeyEventHandler(OnKeyUp);
            owner.EnabledChanged += new EventHandler(OnEnabledChanged);
        }

        public void OnMouseMove(object sender, MouseEventArgs e)
        {
            // Moving the mouse, outside of our client area, whilst
            // button is pressed means the button has to be redrawn
            // in a non-pressed state
            if (_state == ButtonStates.Pressed)
            {
                // Only ever leaves Pressed; moving back inside does not restore it. The result is
                // Focused even when the owner lacks focus.
                if (!_owner.ClientRectangle.Contains(e.X, e.Y))
                    _state = ButtonStates.Focused;
            }
        }

        public void OnMouseEnter(object sender, EventArgs e)
        {
            // The under-mouse variant follows the owner's current focus.
            if (_owner.Focused)
                _state = ButtonStates.FocusedUnderMouse;
            else
                _state = ButtonStates.NormalUnderMouse;
        }

        public void OnMouseLeave(object sender, EventArgs e)
        {
            if (_owner.Focused)
                _state = ButtonStates.Focused;
            else
                _state = ButtonStates.Normal;
        }

        public void OnMouseDown(object sender, MouseEventArgs e)
        {
            // A flag test, so any mask that includes Left counts; right or middle clicks alone
            // change nothing.
            if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
            {
                // Within the bounds of the control?
                if (_owner.ClientRectangle.Contains(e.X, e.Y))
                    _state = ButtonStates.Pressed;
                else
                    _state = ButtonStates.Normal;
            }
        }

        public void OnMouseUp(object sender, MouseEventArgs e)
        {
            if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
            {
                // Relative to the screen, where is the mouse?
                Point pos = _owner.PointToClient(Control.MousePosition);

                // If the mouse in the control client area
                if (_owner.ClientRectangle.Contains(pos.X, pos.Y))
                {
                    // The button was definitely under the mouse						

                    // Within the bounds of the control?
                    if (_owner.ClientRectangle.Contains(e.X, e.Y))
                    {
                        // The mouse was inside the control when button released
                        // So, it was the user requesting we get pressed then released
                        if (_owner.Focused)
                            _state = ButtonStates.FocusedUnderMouse;
                        else
                            _state = ButtonStates.NormalUnderMouse;
                    }
                    else
                    {
                        // Cursor left control whilst pressed, resulted in an unpressed state
                        if (_owner.Focused)
                            _state = ButtonStates.Focused;
                        else
                            _state = ButtonStates.Normal;
                    }
                }
                else
                {
                    // If the mouse in not in the control client area
                    // If the mouse is released and is not inside the client area 
                    // then the control state depends upon whether the mouse was in 
                    // the control when it was last pressed
                    if (_owner.Focused)
                        _state = ButtonStates.Focused;
                    else
                        _state = ButtonStates.Normal;
                }
                // Make sure button image is redrawn in non-pressed state
                _owner.Invalidate(_owner.ClientRectangle);
            }
        }

        public void OnEnter(object sender, EventArgs e)
        {
            // Entering sets Focused even when the mouse is already over the control.
            _state = ButtonStates.Focused;
        }

        public void OnLeave(object sender, EventArgs e)
        {
            // Leaving sets Normal even if the mouse is still over the control.
            _state = ButtonStates.Normal;
        }

        public void OnKeyDown(object sender, KeyEventArgs ke)
        {
            // KeyData carries modifiers, so Shift+Space or Ctrl+Space never match.
            if (ke.KeyData == Keys.Space)
                _state = ButtonStates.Pressed;
        }

        public void OnKeyUp(object sender, KeyEventArgs ke)
        {
            // Release sets Focused whatever the state was before, including a hover state.
            if (ke.KeyData == Keys.Space)
            {
                // Key released so reset button to non-pressed 
                _state = ButtonStates.Focused;

                // Make sure button image is redrawn in non-pressed state
                _owner.Invalidate(_owner.ClientRectangle);
            }
        }

        public void OnEnabledChanged(object sender, EventArgs e)
        {
            // Re-enabling always resets to Normal, dropping any hover or focus state.
            if (_owner.Enabled)
                _state = ButtonStates.Normal;
            else
                _state = ButtonStates.Disabled;
        }
    }
}
