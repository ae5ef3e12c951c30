using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Valvavel.Core.Presentation.VectorGraphics.SvgComponents
{
    public partial class TransparentMaskedTextBox
    {
        /// <summary>
        /// Reads the caret position and draws (or erases) the caret on the panel's image, then
        /// repaints the panel. A call made while one runs is ignored.
        /// </summary>
        private void SetCaret()
        {
            if (_settingCaret || _panel == null || _panel.BackgroundImage == null)
                return;

            _settingCaret = true;
            try
            {
                _caretPosition = GetCaretPosition();
                DrawCaretToBitmap();
                _panel.Invalidate();
            }
            finally
            {
                _settingCaret = false;
            }
        }

        /// <summary>
        /// The system caret's position; where user32 is not there, the position of the character
        /// at the selection start.
        /// </summary>
        private PointF GetCaretPosition()
        {
            IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(STRUCT_POINT)));
            try
            {
                if (GetCaretPos(buffer))
                {
                    STRUCT_POINT point = (STRUCT_POINT)Marshal.PtrToStructure(buffer, typeof(STRUCT_POINT));
                    return new PointF(point.x, point.y);
                }
            }
            catch (DllNotFoundException)
            {
            }
            catch (EntryPointNotFoundException)
            {
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
            if (TextLength == 0 || SelectionStart >= TextLength)
            {
                if (TextLength == 0)
                    return new PointF(1, 1);
                Point last = GetPositionFromCharIndex(TextLength - 1);
                return new PointF(last.X + TextRenderer.MeasureText(Text.Substring(TextLength - 1), Font).Width, last.Y);
            }
            Point p = GetPositionFromCharIndex(SelectionStart);
            return new PointF(p.X, p.Y);
        }
    }
}
