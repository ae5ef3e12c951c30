using System.Windows.Forms;

namespace Valvavel.Core.Presentation.Lux
{
    /// <summary>
    /// This class implements the IWin32Window interface and provides a way to specify what the owner window handle is.
    /// </summary>
    public class Win32Window : IWin32Window
    {
        /// <summary>
        /// Set only by the constructor; the wrapper never checks or owns the window behind the
        /// handle.
        /// </summary>
        private nint _handle;

        /// <summary>
        /// Initializes a new instance of the Win32Window class that wraps a win32 window having the specified window handle (hwnd).
        /// </summary>
        /// <param name="handle"> the window handle (hwnd)</param>
        public Win32Window(nint handle)
        {
            _handle = handle;
        }

        /// <summary>
        /// Lets a raw window handle be passed wherever Windows Forms asks for an owner, such as
        /// showing a dialog.
        /// </summary>
        public nint Handle
        {
            get { return _handle; }
        }
    }
}
