/*
 * Combines a borderless text box with an SvgButton anchored at its right edge into one input
 * control. The text box's key, click, focus, validating and text events are forwarded as this
 * control's own, and the button's click is raised as ButtonClick. Loading an SVG face into the
 * button calls TuneSize, which records the button's natural size and sets this control's height.
 * OnSizeChanged then scales the button to that height, gives the remaining width to the text box
 * and resizes its font to fill it.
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
    public class SvgCurrencyBox : System.Windows.Forms.UserControl
    {
        private string              m_SvgPath;
        private Stream              m_SvgStream;
        private GdiRenderer         m_renderer;
        private SvgButton           m_SvgButton;
        private System.Windows.Forms.TextBox m_TextBox;
        /// <summary>
        /// Button size right after the last SVG load, used as the reference for its aspect ratio.
        /// It is zero until TuneSize runs, and in that case OnSizeChanged keeps the button's
        /// current width.
        /// </summary>
        private Size m_SizeButtonOrig;

        private System.ComponentModel.IContainer components = null;

        public SvgCurrencyBox()
        {
            InitializeComponent();

            m_renderer = new GdiRenderer();

            this.AutoSize = false;

            m_TextBox = new TextBox();
            m_TextBox.Parent = this;
            m_TextBox.BackColor = Color.White;
            m_TextBox.KeyDown += new KeyEventHandler(OnTextBoxKeyDown);
            m_TextBox.KeyPress += new KeyPressEventHandler(OnTextBoxKeyPressed);
            m_TextBox.Click += new EventHandler(OnTextBoxClick);
            m_TextBox.TextChanged += new EventHandler(OnTextChanged);
            m_TextBox.GotFocus += new EventHandler(OnTextBoxGotFocus);
            m_TextBox.LostFocus += new EventHandler(OnTextBoxLostFocus);
            m_TextBox.Validating += new CancelEventHandler(OnTextBoxValidating);
            m_TextBox.AutoSize = false;
            m_TextBox.BorderStyle = BorderStyle.None;
            m_TextBox.TabIndex = 0;

            m_SvgButton = new SvgButton();
            // At this point the button has no tree, so its RenderButton returns at once.
            m_SvgButton.SetRenderer(m_renderer);
            m_SvgButton.Parent = this;
            // Tab skips the button, so keyboard focus moves only through the text box.
            m_SvgButton.TabStop = false;
            m_SvgButton.TabIndex = 1;
            m_SvgButton.Anchor = (AnchorStyles.Right | AnchorStyles.Top);
            m_SvgButton.Click += new EventHandler(OnButtonClick);
        }

        /// <summary>
        /// Only stores the renderer; it is not passed on to the button.
        /// </summary>
        public void SetRenderer(GdiRenderer renderer)
        {
            m_renderer = renderer;
        }

        protected void OnButtonClick(object sender, EventArgs e)
        {
            OnButtonClick(e);
        }

        private void OnTextBoxGotFocus(object sender, EventArgs e)
        {
            this.ActiveControl = m_TextBox;
        }

        private void OnTextBoxLostFocus(object sender, EventArgs e)
        {                        
            this.OnLostFocus(e);
        }

        private void OnTextChanged(object sender, EventArgs e)
        {
            // Raises this class's own TextChanged, which hides Control.TextChanged, with the text
            // box as sender. Handlers on the base event are not called here.
            if (this.TextChanged != null)
            {
                TextChanged(sender, e);
            }
        }

        private void OnTextBoxKeyPressed(object sender, KeyPressEventArgs e)
        {               
            this.OnKeyPress(e);
        }

        private void OnTextBoxKeyDown(object sender, KeyEventArgs e)
        {                
            this.OnKeyDown(e);           
        }

        private void OnTextBoxClick(object sender, EventArgs e)
        {
            this.OnClick(e);
        }

        private void OnTextBoxValidating(object sender, CancelEventArgs e)
        {                
            this.OnValidating(e);        
        }

        private void TuneSize()
        {
            
            // Keeps the width if it already exceeds the button's; otherwise it makes room for
            // both. For example, a 40-wide control with a 100-wide text box and a 60-wide button
            // becomes 160.
            this.Width = this.Width > m_SvgButton.Width ? this.Width : this.m_TextBox.Width + m_SvgButton.Width;

            // Recorded after the width change, so the OnSizeChanged raised by that change still
            // uses the previous reference size. It is recorded before the height change, whose
            // OnSizeChanged then uses this one.
            m_SizeButtonOrig = m_SvgButton.Size;
            this.Height = m_SvgButton.Height;
        }

        protected virtual void OnButtonClick(EventArgs e)
        {
            if (ButtonClick != null)
            {
                ButtonClick(this, e);
            }
        }

        protected override void OnSizeChanged(EventArgs e) 
        {
            base.OnSizeChanged(e);

            // Scales the button's recorded width by the height ratio; for example, a 24 x 20
            // button in a 30-high control becomes 30 / 20 * 24 = 36 wide. The float cast keeps the
            // ratio from being cut to a whole number.
            float btnWidth = m_SizeButtonOrig.Height > 0
                ? (float)this.Height / m_SizeButtonOrig.Height * m_SizeButtonOrig.Width
                : m_SvgButton.Width;

            // Visible reads false while this control itself is not shown, so a layout done then
            // gives the text box the full width and leaves the button where it was.
            if (m_SvgButton.Visible)
            {
                m_SvgButton.Width = (int)btnWidth;
                m_SvgButton.Height = this.Height;
                m_SvgButton.Location = new Point(this.Width - m_SvgButton.Width, m_TextBox.Top);

                m_TextBox.Width = this.Width - m_SvgButton.Width;
            }
            else
            {
                m_TextBox.Width  = this.Width;
            }
            
            m_TextBox.Height = this.Height;           

            //Tune font size
            int     EmHeight            = m_TextBox.Font.FontFamily.GetEmHeight(FontStyle.Regular);
            int     LineSpacing         = m_TextBox.Font.FontFamily.GetLineSpacing(FontStyle.Regular);
            Rectangle clrect            = m_TextBox.ClientRectangle;
            // Picks the font's em size so that one line fills the text box's client height. The
            // product and division are done on ints; for example, height 30, em height 2048 and
            // line spacing 2355 give 61440 / 2355 = 26 pixels.
            float   lfSize              = clrect.Height * EmHeight / LineSpacing;

            // A very small client height rounds down to 0, while Font needs a positive size.
            if (lfSize <= 0)
                lfSize = 1;

            m_TextBox.Font = new Font(m_TextBox.Font.FontFamily, lfSize, m_TextBox.Font.Style, GraphicsUnit.Pixel);
            
        }

        /// <summary>
        /// These protected selection members let subclasses edit the text box contents directly.
        /// </summary>
        protected int SelectionStart
        {
            get
            {
                return m_TextBox.SelectionStart;
            }

            set
            {
                m_TextBox.SelectionStart = value;
            }
        }

        protected string SelectedText
        {
            get
            {
                return m_TextBox.SelectedText;
            }

            set
            {
                m_TextBox.SelectedText = value;
            }
        }

        protected int SelectionLength
        {
            get
            {
                return m_TextBox.SelectionLength;
            }

            set
            {
                m_TextBox.SelectionLength = value;
            }
        }

        public event EventHandler ButtonClick;
        public event EventHandler TextChanged;


        public string Text
        {
            get
            {
                return m_TextBox.Text;
            }

            set
            {                
                // Skips equal values, so setting the same text raises no TextChanged. This Text
                // hides Control.Text.
                if (!this.Text.Equals(value))
                    m_TextBox.Text = value;
            }
        }

        /// <summary>
        /// The setter sets both colors, so the area around the text box matches it. The getter
        /// reads the text box.
        /// </summary>
        public override Color BackColor
        {
            get {
                return m_TextBox.BackColor; 
            }

            set
            {
                m_TextBox.BackColor = value;
                base.BackColor = value;
            }        
        }

        public BorderStyle BorderStyle
        {
            get {                
                return m_TextBox.BorderStyle; 
            }            

            set {
                m_TextBox.BorderStyle = value;
            }
        }

        public HorizontalAlignment TextAlign
        {
            get
            {
                return this.m_TextBox.TextAlign;
            }

            set
            {
                this.m_TextBox.TextAlign = value;
            }
        }

        [Category("Appearance")]
        public bool ShowSvgButton
        {
            get
            {
                return m_SvgButton.Visible;
            }

            set
            {
                // The layout is only redone on the next size change.
                m_SvgButton.Visible = value;
            }
        }

        public RenderingNode GraphicsRoot
        {
            get
            {
                return this.m_SvgButton.GraphicsRoot;
            }

            set
            {
                this.m_SvgButton.GraphicsRoot = value;
                // Runs after the button has resized itself to the new tree.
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
            
                // An empty path only stores the value and leaves the current face in place.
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
                // Any assigned value is ignored, and AutoSize stays false so that OnSizeChanged
                // controls the layout.
                base.AutoSize = false;
            }
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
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
