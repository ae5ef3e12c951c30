using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg.Rendering;
using Valvavel.Core.Presentation.VectorGraphics.Renderer;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.ContainerElements;

namespace Valvavel.Core.Presentation.VectorGraphics.SvgComponents
{
    /// <summary>
    /// Panel that lays out a row of SVG radio buttons
    /// </summary>
    public class SvgRadioButtonList : System.Windows.Forms.Panel
    {
        private SvgRadioButtonListItemsCollection m_items;
        private string m_svgPath;
        private GdiRenderer m_renderer = new GdiRenderer();
        private Size m_newSize;
        /// <summary>
        /// Empty until the first paint, which records the baseline that later sizes are scaled
        /// against.
        /// </summary>
        private Size m_previousSize = new Size(0, 0);

        public SvgRadioButtonList() : base()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            m_items = new SvgRadioButtonListItemsCollection();
            m_items.SetParent(this);
            m_items.SetRenderer(new GdiRenderer());
        } // ctr

#region Overriden methods
        public event ItemCheckEventHandler ItemCheck;

        protected override void OnPaint(PaintEventArgs pe)
        {
            // Check design mode
            if (this.DesignMode)
            {
                base.OnPaint(pe);
                return;
            }
            base.OnPaint(pe);

            Graphics g = pe.Graphics;
            Rectangle itemBounds = new Rectangle();
            Rectangle listBounds = this.ClientRectangle;
            // AutoScrollPosition is zero or negative when scrolled, so the row shifts left with
            // the scroll.
            Point curPosition = this.AutoScrollPosition;
            int x = curPosition.X;
            
            // Clear the background
            g.FillRectangle(new SolidBrush(this.BackColor), this.ClientRectangle);

            // The size at first paint becomes the fixed reference for all later scaling.
            if (m_previousSize.IsEmpty)
            {
                m_previousSize = this.Size;
            }
            if (m_newSize.IsEmpty)
                m_newSize = this.Size;
            // A single size is applied to every item in the row.
            Size itemSize = this.m_items.GetSizeRadioButton();
            int newWidth = 0;
            int newHeight = 0;
            // Render items
            foreach (Object item in m_items)
            {
                // Items that are not SvgRadioButton are skipped and take no space.
                if (item is SvgRadioButton)
                {
                    // Scales the item size by the panel's growth, using integer division. A
                    // 200-wide baseline, a current 300 width and a 50-wide button give 300*50/200
                    // = 75.
                    newWidth = ((this.m_newSize.Width * itemSize.Width) / m_previousSize.Width);
                    newHeight = ((this.m_newSize.Height * itemSize.Height) / m_previousSize.Height);
                    
                    itemBounds.Location = new Point(x, listBounds.Y);
                    itemBounds.Size = new Size(newWidth, newHeight);
                    (item as SvgRadioButton).SetBounds(itemBounds.Left, itemBounds.Top+5, itemBounds.Width, itemBounds.Height);
                    // One-pixel gap between buttons.
                    x = x + newWidth + 1;
                }
            } // foreach(Object item in m_items)
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // Layout of the buttons happens in OnPaint, so a size change only records the size and
            // requests a repaint.
            m_newSize = this.Size;
            this.Invalidate();
            
        }

        /// <summary>
        /// Gets whether the item at the given index is checked.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public bool GetItemChecked(int index)
        {
            // A null item reports false.
            if (m_items[index] != null)
            {
                if (m_items[index].Checked)
                {
                    return true;
                }
                else
                {
                    return false;
                }
                
            }
            else
            {
                return false;
            }
            
        }

        public void SetItemChecked(int index, bool value)
        {
            // A null item is left unchanged.
            if (m_items[index] != null)
            {
                this.m_items[index].Checked = value;
            }
        }

        #endregion Overriden methods

        #region Inherited properties

        /// <summary>
        /// Gets prepared list of radio buttons
        /// </summary>
        [Category("Data")]
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content)]
        public SvgRadioButtonListItemsCollection Items
        {
            get { return m_items; }
        }

        /// <summary>
        /// Gets or sets path to the SVG file with control face description
        /// </summary>
        [DescriptionAttribute("Path to the SVG file with control face description")]
        public string SVGSource
        {
            get { return m_svgPath; }
            set
            {
                m_svgPath = value;
                // The items collection does any loading; the panel only keeps the path.
                m_items.SetSvgPath(m_svgPath);
            }
        } // SVGSource

        /// <summary>
        /// Hides inherited property from design view
        /// </summary>
        [Browsable(false),
        EditorBrowsable(EditorBrowsableState.Never)]
        public override bool AutoSize
        {
            get { return base.AutoSize; }
            set { base.AutoSize = false; }
        }   // AutoSize
#endregion Inherited properties

#region Component Designer generated code
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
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

#endregion
    } // SvgRadioButtonList
} // Valvavel.Core.Presentation.VectorGraphics.SvgComponents
