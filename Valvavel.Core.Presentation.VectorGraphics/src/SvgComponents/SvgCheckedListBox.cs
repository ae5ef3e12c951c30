using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi;

namespace Valvavel.Core.Presentation.VectorGraphics.SvgComponents
{
    /// <summary>
    /// Panel that lists SVG rendered checkboxes.
    /// </summary>
    public class SvgCheckedListBox : Panel
    {
        /// <summary>
        /// renderer for panel elements
        /// </summary>
        GdiRenderer m_renderer = new GdiRenderer();
        SvgCheckedListBoxItemsCollection m_items;
        private string m_svgPath;
        private Size m_previousSize = new Size(0, 0);
        private Size m_newSize;
        /// <summary>
        /// internal panel generator
        /// </summary>
        public SvgCheckedListBox()
        {
            InitializeComponent();
            //build items collection
            m_items = new SvgCheckedListBoxItemsCollection();
            // Item state changes are forwarded to this panel so they can be raised as ItemCheck.
            m_items.ItemsStateChanged += new EventHandler<SvgCheckedListCheckedChangedEventArgs>(m_items_ItemsStateChanged);
            m_items.SetParent(this);
            m_items.SetRenderer(new GdiRenderer());

        }
        /// <summary>
        /// raised in case of item changing state
        /// </summary>
        public event ItemCheckEventHandler ItemCheck;

        void m_items_ItemsStateChanged(object sender, SvgCheckedListCheckedChangedEventArgs e)
        {
            //take model and preview item state
            int index = m_items.IndexOf(e.CheckedBox);
            CheckState newValue = e.CheckedBox.CheckState;
            // The stored state is read before it is updated, so the event args carry the new value
            // from the box and the old value from the collection. This follows the
            // ItemCheckEventArgs order: index, then new value, then current value.
            CheckState currentValue = m_items.GetItemState(index);
            //Create the ItemCheckgeneric argument.
            ItemCheckEventArgs ice = new ItemCheckEventArgs(index, newValue, currentValue);
            //rise event
            OnItemCheck(ice);
        }
        /// <summary>
        /// OnPaint override
        /// </summary>
        /// <param name="pe"></param>
        protected override void OnPaint(PaintEventArgs pe)
        {
            // In the designer only the base painting runs, so no item layout happens there.
            if (DesignMode)
            {
                base.OnPaint(pe);
                return;
            }
            base.OnPaint(pe);
            Graphics g = pe.Graphics;
            Rectangle boundsRectangle = new Rectangle();
            Rectangle localBounds = this.ClientRectangle;
            Point scrollPosition = this.AutoScrollPosition;
            //offset drawing in y direction based on scrollbar
            int startPos = scrollPosition.Y;
            // The background is repainted over the whole client area before the boxes are laid out
            // again.
            g.FillRectangle(new SolidBrush(BackColor), ClientRectangle);

            // The size at the first paint becomes the fixed baseline for all later scaling, so it
            // is captured only once.
            if (m_previousSize.IsEmpty)
                m_previousSize = Size;
            if (m_newSize.IsEmpty)
                m_newSize = Size;

            Size controlSize = m_items.GetSizeCheckBox();
            int adjustedWidth = 0;
            int adjustedHeight = 0;
            int totalHeight = 0;
            //render panel items via internal checkbox items
            foreach (var item in m_items)
            {
                // Only SvgCheckBox items are laid out; other items in the collection get no
                // position.
                if (item is SvgCheckBox)
                {
                    //take svg checkbox size and adjust coordinates
                    adjustedWidth = (this.m_newSize.Width * controlSize.Width) / m_previousSize.Width;
                    adjustedHeight = (this.m_newSize.Height * controlSize.Height) / m_previousSize.Height;

                    boundsRectangle.Location = new Point(localBounds.X, startPos);
                    boundsRectangle.Size = new Size(adjustedWidth, adjustedHeight);
                    // The extra pixel leaves a one-pixel gap between stacked boxes.
                    totalHeight = adjustedHeight + 1;
                    item.SetBounds(boundsRectangle.Left, boundsRectangle.Top, boundsRectangle.Width, boundsRectangle.Height);
                    //adjust new lication
                    startPos = startPos + totalHeight;
                }
            }
        }
        /// <summary>
        /// on resize update panel
        /// </summary>
        /// <param name="e"></param>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // The new size is stored for the scaling in OnPaint, and Invalidate makes that layout
            // run.
            m_newSize = this.Size;
            Invalidate();
        }
        /// <summary>
        /// invokes ItemCheck event handler
        /// </summary>
        /// <param name="ice"></param>
        protected virtual void OnItemCheck(ItemCheckEventArgs ice)
        {
            //get local copy for thread safe 
            ItemCheckEventHandler eventArgs = ItemCheck;
            //invoke check if initialized
            if (eventArgs != null)
                eventArgs(this, ice);
        }
        /// <summary>
        /// retrieves if the item is checked 
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        /// 
        public bool GetItemChecked(int index)
        {
            //simple check in handler
            if (m_items[index] != null)
            {
                if (m_items[index].Checked)
                    return true;
                return false;
            }
            return false;
        }
        /// <summary>
        /// sets the itemd as checked
        /// </summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        public void SetItemChecked(int index, bool value)
        {
            if (m_items[index] != null)
            {
                // Setting Checked may raise ItemsStateChanged, and so ItemCheck, before the stored
                // state below is updated.
                m_items[index].Checked = value;
                //preeview its state
                m_items.SetItemState(index, m_items[index].CheckState);
            }
        }
        #region Public members

        /// <summary>
        /// the collection of elements
        /// </summary>
        [Category("Data"), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public SvgCheckedListBoxItemsCollection Items
        {
            get { return m_items; }
        }
        /// <summary>
        /// Svg source
        /// </summary>
        [Description("Path to the SVG file with control face description")]
        public String SVGSource
        {
            get
            {
                return m_svgPath;
            }

            set
            {
                m_svgPath = value;
                // The path is passed on to the collection so its items take their look from this
                // file.
                m_items.SetSvgPath(m_svgPath);
            }
        }
        /// <summary>
        /// auto sizing is always disabled
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public override bool AutoSize
        {
            get
            {
                return base.AutoSize;
            }
            set
            {
                // Any assigned value is ignored and AutoSize is forced to false.
                base.AutoSize = false;

            }
        }
        #endregion
        /// <summary>
        /// dispose method
        /// </summary>
        /// <param name="disposing"></param>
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
        /// <summary>
        /// designer generated
        /// </summary>
        void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
    }

    /// <summary>
    /// args for events
    /// </summary>
    public class SvgCheckedListCheckedChangedEventArgs : EventArgs
    {
        private SvgCheckBox _CheckeItem;

        public SvgCheckBox CheckedBox
        {
            get { return _CheckeItem; }
        }
        
        public SvgCheckedListCheckedChangedEventArgs(SvgCheckBox checkeItem)
        {
            _CheckeItem = checkeItem;
        }
    }
}
