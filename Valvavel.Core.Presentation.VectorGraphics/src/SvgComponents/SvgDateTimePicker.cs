/*
 * Shows a date in a read-only text box, with an SvgButton at its right that toggles a month
 * calendar form. The calendar is placed next to this control inside the parent's client area. It
 * writes each browsed or selected date into the text box as a short date string, and it hides on
 * selection or when it loses activation. An SVG face loaded into the button sets the control
 * height through TuneSize, and OnSizeChanged scales the button width to that height and resizes
 * the font to fill the text box.
 */
using System;
using System.IO;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg.Rendering;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.ContainerElements;
namespace Valvavel.Core.Presentation.VectorGraphics.SvgComponents
{
    public class SvgDateTimePicker : System.Windows.Forms.UserControl
    {
        private string m_SvgPath;
        private Stream m_SvgStream;
        private GdiRenderer m_renderer;
        private SvgButton m_SvgButton;
        private System.Windows.Forms.TextBox m_TextBox;
        private MonthCaledarForm m_CalendarForm;
        /// <summary>
        /// Button size after the last SVG load, used for the aspect ratio in OnSizeChanged.
        /// </summary>
        private Size m_SizeButtonOrig;

        private System.ComponentModel.IContainer components = null;

        public SvgDateTimePicker()
        {
            InitializeComponent();

            SetStyle(ControlStyles.UserPaint, true);
            this.AutoSize = false;
            this.BorderStyle = BorderStyle.None;

            m_TextBox = new TextBox();
            m_TextBox.Parent = this;
            m_TextBox.AutoSize = false;
            
            m_SvgButton = new SvgButton();
            m_SvgButton.Parent = this;
            m_SvgButton.TabStop = false;
            m_SvgButton.Anchor = (AnchorStyles.Right | AnchorStyles.Top);
            m_SvgButton.Click += new EventHandler(OnButtonClick);

            m_TextBox.BackColor = SystemColors.Window;
            m_TextBox.ReadOnly = true;
            // Starts on today's date. This control keeps no date field, only the text.
            m_TextBox.Text = DateTime.Today.ToShortDateString();
            m_TextBox.KeyDown += new KeyEventHandler(OnKeyDownEnter);
            m_TextBox.TextChanged += new EventHandler(OnTextChanged);
            m_TextBox.Click += new EventHandler(OnTextBoxClick);

            m_CalendarForm = new MonthCaledarForm();
            m_CalendarForm.Visible = false;
            // Manual start position, so the Location set in OnButtonClick is honoured.
            m_CalendarForm.StartPosition = FormStartPosition.Manual;
            m_CalendarForm.DateSelected += new EventHandler<DateRangeEventArgs>(OnDateSelected);
            m_CalendarForm.DateChanged += new EventHandler<DateRangeEventArgs>(OnDateChanged);
            // Hides the calendar when it loses activation, unless the pointer is on the button,
            // whose click then hides it.
            m_CalendarForm.Deactivate += new EventHandler(OnCalendarDeactivate);
        }

        public void SetRenderer(GdiRenderer renderer)
        {
            // Stores the renderer and hands it to the button, which re-renders its current face.
            m_renderer = renderer;
            m_SvgButton.SetRenderer(m_renderer);
        }

        private void OnCalendarDeactivate(object sender, EventArgs e)
        {
            // Without the pointer check, clicking the button while the calendar is open would hide
            // it here, and OnButtonClick's toggle would then show it again.
            if (m_CalendarForm.Visible && !m_SvgButton.RectangleToScreen(m_SvgButton.ClientRectangle).Contains(Control.MousePosition))
            {
                m_CalendarForm.Visible = false;
            }
        }

        private void OnDateChanged(object sender, DateRangeEventArgs e)
        {
            // Only the start of the range is shown; the end of a range is ignored.
            m_TextBox.Text = e.Start.ToShortDateString();
        }

        private void OnDateSelected(object sender, DateRangeEventArgs e)
        {
            m_TextBox.Text = e.Start.ToShortDateString();
            m_CalendarForm.Visible = false;
        }

        private void OnTextBoxClick(object sender, EventArgs e)
        {
            this.OnClick(e);
        }

        private void OnButtonClick(object sender, EventArgs e)
        {
            // this.Bounds is in the parent's client coordinates, the same space as pbr, so the two
            // can be compared before PointToScreen converts the result.
            Rectangle br = this.Bounds;
            Rectangle pbr = this.Parent.ClientRectangle;

            Point ormPoint;

            //set position of the calendar relative the down arrow
            //if default position is out of allowed space then change default

            if (br.Right - m_CalendarForm.Width < pbr.Left)
            {
                // Example: bounds X 10, Y 200, 120 x 24 in a 400 x 300 parent, with a 230 x 180
                // calendar. Since 130 - 230 < 0, this branch is taken, and since 224 + 180 > 300,
                // the calendar is placed at (10, 200) over the control; otherwise it goes below at
                // (10, 224).
                if (br.Bottom + m_CalendarForm.Height > pbr.Bottom)
                {
                    ormPoint = new Point(br.X, br.Y);
                }
                else
                {
                    ormPoint = new Point(br.X, br.Y + this.Height);
                }
            }
            else
            {
                // Right-aligned to the control. It opens above when it would pass the parent's
                // bottom, and below otherwise.
                if (br.Bottom + m_CalendarForm.Height > pbr.Bottom)
                {
                    ormPoint = new Point(br.Right - m_CalendarForm.Width, br.Y - m_CalendarForm.Height);
                }
                else
                {
                    ormPoint = new Point(br.Right - m_CalendarForm.Width, br.Y + this.Height);
                }
            }

            m_CalendarForm.Location = this.Parent.PointToScreen(ormPoint);
            // A second click hides the calendar again.
            m_CalendarForm.Visible = !m_CalendarForm.Visible;
        }

        private void OnKeyDownEnter(object sender, KeyEventArgs e)
        {
            //fire OnButtonClick - calendar visualization
            if (e.KeyData == Keys.Space)
            {
                // KeyData includes modifiers, so only a bare Space opens the calendar and
                // Shift+Space does not. The key is still forwarded afterwards.
                this.OnButtonClick(sender, e);
            }

            this.OnKeyDown(e);
        }

        private void OnTextChanged(object sender, EventArgs e)
        {
            // When trimming changes the text, this assignment raises TextChanged again and
            // re-enters here with the trimmed text, so handlers can run twice for one edit.
            m_TextBox.Text = m_TextBox.Text.Trim();

            if (TextChanged != null)
            {
                TextChanged(sender, e);
            }
        }

        private void TuneSize()
        {
            // Keeps the width if it is wider than the button; otherwise it uses text box width
            // plus button width.
            this.Width = this.Width > m_SvgButton.Width ? this.Width : this.m_TextBox.Width + m_SvgButton.Width;
            
            m_SizeButtonOrig = m_SvgButton.Size;
            this.Height = m_SvgButton.Height;
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);

            float btnWidth = m_SizeButtonOrig.Height > 0
                ? (float)this.Height / m_SizeButtonOrig.Height * m_SizeButtonOrig.Width
                : m_SvgButton.Width;

            // The button always gets its scaled width here, even when hidden; for example, a 24 x
            // 20 button in a 30-high control gets 36 pixels at the right edge.
            m_SvgButton.Bounds = new Rectangle(this.Width - (int)btnWidth, m_TextBox.Top, (int)btnWidth, this.Height);
            m_TextBox.Width = this.Width - m_SvgButton.Width;
            m_TextBox.Height = this.Height;

            //Tune font size
            int EmHeight = m_TextBox.Font.FontFamily.GetEmHeight(FontStyle.Regular);
            int LineSpacing = m_TextBox.Font.FontFamily.GetLineSpacing(FontStyle.Regular);
            Rectangle clrect = m_TextBox.ClientRectangle;
            // The integer product and division give the em size whose line height fits the client
            // height; for example, 30 * 2048 / 2355 = 26 pixels.
            float lfSize = clrect.Height * EmHeight / LineSpacing;

            if (lfSize <= 0)
                lfSize = 1;

            m_TextBox.Font = new Font(m_TextBox.Font.FontFamily, lfSize, m_TextBox.Font.Style, GraphicsUnit.Pixel);
        }

        public event EventHandler TextChanged;

        public string Text
        {
            get
            {
                return m_TextBox.Text;
            }

            set
            {
                // Goes through OnTextChanged, so the stored text is trimmed.
                m_TextBox.Text = value;
            }
        }

        public RenderingNode GraphicsRoot
        {
            get
            {
                return m_SvgButton.GraphicsRoot;
            }

            set
            {
                m_SvgButton.GraphicsRoot = value;
                TuneSize();
            }
        }

        [Category("Misc")]
        [DefaultValue("")]
        [Description("Path to the SVG file with control face description")]
        public string SVGSource
        {
            get
            {
                return m_SvgPath;
            }

            set
            {
                m_SvgPath = value;

                if (!String.IsNullOrEmpty(m_SvgPath))
                {
                    m_SvgButton.SVGSource = m_SvgPath;
                    TuneSize();
                }
            }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Stream SVGSourceStream
        {
            get
            {
                return m_SvgStream;
            }

            set
            {
                m_SvgStream = value;

                if (m_SvgStream != null)
                {
                    m_SvgButton.SVGSourceStream = m_SvgStream;
                    TuneSize();
                }
            }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override bool AutoSize
        {
            get
            {
                return base.AutoSize;
            }

            set
            {
                // Assigned values are ignored, so the layout in OnSizeChanged controls the size.
                base.AutoSize = false;
            }
        }

        public bool UpdateOnSizeChanged
        {
            get
            {
                return m_SvgButton.UpdateOnSizeChanged;
            }

            set
            {
                m_SvgButton.UpdateOnSizeChanged = value;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion
    }
    ///////////////////////////////////////////////////////////////////////////
}
