/*
 * Gives a MaskedTextBox a translucent background by painting the control into a bitmap and showing
 * that bitmap on a child panel laid over its client area. On appearance, focus, key, mouse and
 * scroll changes, UpdateRegion prints the control on a solid AlphaBackColor, remaps that color to
 * the same color with AlphaAmount alpha, and gives the panel a copy. A timer at the system caret
 * blink rate toggles a caret flag, and DrawCaretToBitmap paints or erases a caret on the panel's
 * copy. The panel sends mouse messages back to the text box so that editing and selection still
 * work beneath it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Color = System.Drawing.Color;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;
using SystemInformation = System.Windows.Forms.SystemInformation;

namespace Valvavel.Core.Presentation.VectorGraphics.SvgComponents
{
    public partial class TransparentMaskedTextBox : MaskedTextBox
    {
        #region Windows API CONSTANTS
        protected internal const int EM_GETLINECOUNT = 0xBA;

        protected internal const int EM_LINEINDEX = 0xBB;
        protected internal const int EM_LINELENGTH = 0xC1;
        protected internal const int EM_LINEFROMCHAR = 0xC9;
        protected internal const int EM_GETSEL = 0xB0;
        protected internal const int EM_GETFIRSTVISIBLELINE = 0xCE;
        protected internal const int EM_SETEVENTMASK = 0x0400 + 49;
        protected internal const int EM_POSFROMCHAR = 0xD6;
        protected internal const int EN_UPDATE = 0x0400;
        protected internal const int EM_MOUSESELECT = 0xFF;
        protected internal const int WM_PRINT = 0x0300 + 23;
        protected internal const int PRF_ERASEBKGND = 8;
        protected internal const int PRF_CLIENT = 4;
        protected internal const int PRF_NONCLIENT = 2;
        protected internal const int WM_MOUSEMOVE = 0x0200;
        protected internal const int WM_LBUTTONDOWN = 0x0200 + 1;
        protected internal const int WM_LBUTTONUP = 0x0200 + 2;
        protected internal const int WM_RBUTTONDOWN = 0x0200 + 4;
        protected internal const int WM_LBUTTONDBLCLK = 0x0200 + 3;
        protected internal const int WM_MOUSELEAVE = 0x02A3;
        protected internal const int WM_MOUSEACTIVATE = 0x21;
        protected internal const int WM_HSCROLL = 0x114;
        protected internal const int WM_VSCROLL = 0x115;
        protected internal const int WM_MOUSEWHEEL = 0x020A;
        protected internal const int WM_SETREDRAW = 0xB;
        protected internal const int WM_KEYDOWN = 0x100;
        protected internal const int EM_FORMATRANGE = 1081;
        protected internal const int EM_SETCHARFORMAT = 1024 + 68;
        protected internal const int EM_GETCHARFORMAT = 1024 + 58;
        protected internal const int CFM_BACKCOLOR = 0x04000000;
        protected internal const int CFM_COLOR = 0x40000000;
        protected internal const int CFE_AUTOBACKCOLOR = CFM_BACKCOLOR;
        protected internal const int SCF_SELECTION = 0x1;
        protected internal const int MK_LBUTTON = 0x1;

        protected internal const int SB_LINEUP = 0;
        protected internal const int SB_LINEDOWN = 1;
        #endregion

        #region Windows API Routines
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        protected static extern bool GetCaretPos(IntPtr lpPoint);

        #endregion

        #region STRUCTURE
        protected struct STRUCT_POINT
        {
            public int x;
            public int y;
        }

        #endregion

        #region AlphaTransparentPanel
        /// <summary>
        /// Overlay panel that shows the captured image as its background. It is not selectable, so
        /// focus stays with the text box.
        /// </summary>
        private class TransparentPanel : Panel
        {

            #region Construction - Destruction
            private TransparentMaskedTextBox _controlMaster;
            protected internal TransparentPanel(TransparentMaskedTextBox MasterControl)
            {
                _controlMaster = MasterControl;
                Size = MasterControl.ClientSize;
                Location = new Point(0, 0);
                SetStyle(ControlStyles.AllPaintingInWmPaint, true);
                SetStyle(ControlStyles.UserPaint, true);
                SetStyle(ControlStyles.DoubleBuffer, true);
                SetStyle(ControlStyles.Selectable, false);
            }
            #endregion

            #region Overrides
            /// <summary>
            /// After its own handling, the panel replays mouse activation, move, button and leave
            /// messages on the owning text box, so clicks and drag selection reach the edit control
            /// under the overlay; the -1 argument discards any return value.
            /// </summary>
            protected override void WndProc(ref Message m)
            {
                base.WndProc(ref m);
                switch (m.Msg)
                {
                    case WM_MOUSEACTIVATE:
                    case WM_MOUSEMOVE + 0:
                    case WM_LBUTTONDOWN:
                    case WM_LBUTTONUP:
                    case WM_LBUTTONDBLCLK:
                    case WM_RBUTTONDOWN:
                    case WM_MOUSELEAVE:
                         _controlMaster.SendMessageToControl(m.Msg, m.WParam, m.LParam, -1);
                        break;
                }
            }
            #endregion
        }
        #endregion

        #region Construction - Destruction
        public TransparentMaskedTextBox()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods
        /// <summary>
        /// Returns a new bitmap of the same size in which pixels of exactly Old are drawn as New
        /// and all other pixels are copied unchanged. A null source gives null. When NeedDispose is
        /// true the source is disposed here, so the caller must not use it afterwards.
        /// </summary>
        protected internal Bitmap MapColors(Color Old, Color New, Bitmap Bmp, bool NeedDispose)
        {
            if (Bmp == null)
                return null;

            Bitmap Output = new Bitmap(Bmp.Width, Bmp.Height);
            Graphics grD = Graphics.FromImage(Output);
            ColorMap[] UpdatedColorMap = new ColorMap[1];
            UpdatedColorMap[0] = new ColorMap();
            UpdatedColorMap[0].OldColor = Old;
            UpdatedColorMap[0].NewColor = New;
            ImageAttributes IA = new ImageAttributes();
            IA.SetRemapTable(UpdatedColorMap, ColorAdjustType.Bitmap);
            grD.DrawImage(Bmp, new Rectangle(new Point(0, 0), new Size(Bmp.Width, Bmp.Height)), 0, 0, Bmp.Width, Bmp.Height, GraphicsUnit.Pixel, IA);
            grD.Dispose();
            if (NeedDispose)
                Bmp.Dispose();

            return Output;
        }
        /// <summary>
        /// Runs a message synchronously through this control's own WndProc rather than the window
        /// message queue, and returns part of the processed message chosen by ReturnInstance: 0 the
        /// Message, 1 Result, 2 WParam, 3 LParam, any other value a boxed -1.
        /// </summary>
        protected internal object SendMessageToControl(int Msg, IntPtr WParams, IntPtr LParams, int ReturnInstance)
        {
            Message m = Message.Create(Handle, Msg, WParams, LParams);

            this.WndProc(ref m);
            switch (ReturnInstance)
            {
                case 0:
                    return m;

                case 1:
                    return m.Result;

                case 2:
                    return m.WParam;

                case 3:
                    return m.LParam;
            }
            return -1;
        }

        #endregion

        #region Overrides
        /// <summary>
        /// Each of these overrides lets the base class act first and then rebuilds the overlay
        /// image, so the panel shows the state after the change.
        /// </summary>
        protected override void OnInvalidated(InvalidateEventArgs e)
        {
            base.OnInvalidated(e);
            UpdateRegion();
        }
        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            UpdateRegion();
        }
        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            // Shows the caret at once and starts the blink timer; only this override starts the
            // timer.
            _caretNeedDraw = true;
            _timerBlinkCaret.Start();
            UpdateRegion();
        }
        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            // The caret flag is cleared before the rebuild so the new image carries no caret.
            _timerBlinkCaret.Stop();
            _caretNeedDraw = false;
            UpdateRegion();
            _timerBlinkCaret.Stop();
        }
        protected override void OnForeColorChanged(EventArgs e)
        {
            base.OnForeColorChanged(e);
            UpdateRegion();
        }
        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            UpdateRegion();
        }
        protected override void OnBorderStyleChanged(EventArgs e)
        {
            base.OnBorderStyleChanged(e);
            UpdateRegion();
        }
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // Keeps the overlay panel covering the whole client area.
            _panel.Size = ClientSize;
        }
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            UpdateRegion();
        }
        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            UpdateRegion();
        }
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            UpdateRegion();
        }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            UpdateRegion();
        }
        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            UpdateRegion();
        }
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            // Scrolling and the mouse wheel move the text, so the caret is hidden, blinking stops
            // until focus is gained again, and the image is rebuilt.
            if ((m.Msg == WM_HSCROLL) || (m.Msg == WM_VSCROLL) || (m.Msg == WM_MOUSEWHEEL))
            {
                _caretNeedDraw = false;
                _timerBlinkCaret.Stop();
                UpdateRegion();
            }
            else if ((m.Msg == WM_MOUSEMOVE) && (m.WParam != IntPtr.Zero))
            {
                // A non-zero WParam on a mouse move means a button or modifier key is held, as
                // during drag selection; the caret is hidden and the image rebuilt so the
                // selection shows.
                _caretNeedDraw = false;
                UpdateRegion();
            }
        }
        #endregion

        #region Fields
        private TransparentPanel _panel;
        private Bitmap _bmpClientRegion;
        private PointF _caretPosition;
        private bool _caretNeedDraw;
        private Timer _timerBlinkCaret;
        #endregion

        #region Methods
        /// <summary>
        /// The timer and panel are created before AlphaAmount and AlphaBackColor are assigned,
        /// because both setters call UpdateRegion, which uses them.
        /// </summary>
        private void InitializeComponent()
        {
            _updatingRegion = false;
            _settingCaret = false;
            _caretNeedDraw = false;
            _timerBlinkCaret = new Timer();
            _timerBlinkCaret.Tick += _timerBlinkCaret_Elapsed;
            _timerBlinkCaret.Interval = SystemInformation.CaretBlinkTime;
            _panel = new TransparentPanel(this);
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            BackColor = Color.Transparent;
            Multiline = false;
            AlphaAmount = 0;
            AlphaBackColor = Color.White;
            Controls.Add(_panel);
            Show();
        }
        /// <summary>
        /// Prints the background and client area into a new bitmap of the client size with
        /// WM_PRINT; the caller owns the result. A zero width or height gives null, which MapColors
        /// passes on, and UpdateRegion then leaves the panel image unchanged.
        /// </summary>
        private Bitmap CaptureClientRegion()
        {
            if ((ClientRectangle.Width > 0) && (ClientRectangle.Height > 0))
            {
                Bitmap bmpOutput = new Bitmap(ClientRectangle.Width, ClientRectangle.Height);
                Graphics grClientImage = Graphics.FromImage(bmpOutput);
                IntPtr PtrDc = grClientImage.GetHdc();

                SendMessageToControl(WM_PRINT, PtrDc, ((IntPtr)(PRF_ERASEBKGND + PRF_CLIENT)), -1);
                grClientImage.ReleaseHdc(PtrDc);
                grClientImage.Dispose();
                return bmpOutput;
            }
            return null;
        }

        /// <summary>
        /// Re-entry guard: changing the back color and the panel image inside UpdateRegion can
        /// invalidate the control, which would call UpdateRegion again.
        /// </summary>
        private bool _updatingRegion;
        private void UpdateRegion()
        {
            if (_updatingRegion)
                return;

            _updatingRegion = true;
            try
            {
                if (_bmpClientRegion != null)
                    _bmpClientRegion.Dispose();

                // A solid AlphaBackColor gives the capture one known background color for
                // MapColors to replace. Example: with White and an AlphaAmount of 128, background
                // pixels become white at about half opacity; with 0 they become fully transparent
                // while the text keeps its color.
                base.BackColor = AlphaBackColor;
                _bmpClientRegion = MapColors(AlphaBackColor, Color.FromArgb(AlphaAmount, AlphaBackColor), CaptureClientRegion(), true);
                // This goes through the hidden property, which always sets Transparent.
                BackColor = Color.Transparent;

                if (_bmpClientRegion != null)
                {
                    // The panel gets a clone so that _bmpClientRegion stays free of the caret and
                    // can be cloned again to erase it; the old panel image is disposed only after
                    // the swap.
                    Image oldImage = _panel.BackgroundImage;
                    _panel.BackgroundImage = ((Bitmap)_bmpClientRegion.Clone());
                    if (oldImage != null)
                        oldImage.Dispose();
                    SetCaret();
                }
            }
            finally
            {
                _updatingRegion = false;
            }
        }
        /// <summary>
        /// When the caret flag is set, paints a ForeColor rectangle, the system caret width by the
        /// font height, at _caretPosition on the panel's image. Otherwise it erases the caret by
        /// swapping in a fresh clone of the clean image, except during UpdateRegion, which has just
        /// installed one. Design mode draws nothing.
        /// </summary>
        private void DrawCaretToBitmap()
        {
            if (DesignMode)
                return;

            if (_caretNeedDraw)
            {
                using (Graphics grCaret = Graphics.FromImage(_panel.BackgroundImage))
                    grCaret.FillRectangle(new SolidBrush(ForeColor), _caretPosition.X, _caretPosition.Y, SystemInformation.CaretWidth, FontHeight);
            }
            else
            {
                if (_updatingRegion == false)
                {
                    Image oldImage = _panel.BackgroundImage;
                    _panel.BackgroundImage = ((Bitmap)_bmpClientRegion.Clone());
                    if (oldImage != null)
                        oldImage.Dispose();
                }
            }
        }

        private bool _settingCaret;
        private bool _painting;
        /// <summary>
        /// Each tick flips the flag, so the caret shows and hides on alternate ticks, each lasting
        /// one system blink interval.
        /// </summary>
        private void _timerBlinkCaret_Elapsed(object sender, EventArgs e)
        {
            _caretNeedDraw = !_caretNeedDraw;
            SetCaret();
        }
        #endregion

        #region Properties (Hidden)
        /// <summary>
        /// Hides the inherited BackColor from code that uses this type: the setter ignores its
        /// value and always sets Transparent. Multiline below is likewise held at false.
        /// </summary>
        protected Color BackColor
        {
            get
            {
                return base.BackColor;
            }
            set
            {
                base.BackColor = Color.Transparent;
            }
        }
        protected bool Multiline
        {
            get
            {
                return base.Multiline;
            }
            set
            {
                base.Multiline = false;
            }
        }

        #endregion
        #region Properties (Public)
        /// <summary>
        /// Alpha from 0, fully transparent, to 255, opaque, applied to the background pixels; each
        /// change rebuilds the image.
        /// </summary>
        [Category("Appearance")]
        [Description("The Alpha Amount, or transparency amount, applied to the background.")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int AlphaAmount
        {
            get
            {
                return _alphaAmount;
            }
            set
            {
                // Values outside 0 to 255 throw before the field changes.
                if ((value > EM_MOUSESELECT) || (value < 0))
                    throw new Exception("AlphaAmount must be between 0 and 255!");

                _alphaAmount = value;
                UpdateRegion();
            }
        }
        private Color _alphaBackColor;
        private int _alphaAmount;
        /// <summary>
        /// The color painted behind the text before the capture and then made translucent; each
        /// change rebuilds the image.
        /// </summary>
        [Category("Appearance")]
        [Description("The visible background color for the AlphaTextBox.")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Color AlphaBackColor
        {
            get
            {
                return _alphaBackColor;
            }
            set
            {
                _alphaBackColor = value;
                UpdateRegion();
            }
        }
        #endregion

        #region Support variables
        private BorderStyle _borderStyle;

        #endregion
    }
}
