/*
 * Provides a DataGridView column whose cells are SvgButtonCell, and an SvgButton that acts as the
 * grid's editing control. The column's Renderer, GraphicsRoot and SvgSource properties store
 * nothing themselves. They read and write the matching members of the column's cell template. The
 * editing control exposes its Text as the cell's formatted value. On each text change it marks
 * itself changed and tells the owning grid that the current cell is dirty, so the grid must assign
 * EditingControlDataGridView before any text changes.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg.Rendering;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;


namespace Valvavel.Core.Presentation.VectorGraphics.SvgComponents
{
	public class SvgButtonColumn : DataGridViewColumn
	{
		/// <summary>
		/// Passes a new SvgButtonCell to the base constructor, so a new column already has a
		/// template and the forwarding properties below work without further setup.
		/// </summary>
		public SvgButtonColumn() : base(new SvgButtonCell())
			{
			}

		public override DataGridViewCell CellTemplate
			{
			get
				{
                return base.CellTemplate;
				}
            set
                {
                // Null is allowed. Otherwise the test asks whether an SvgButtonCell could be
                // assigned to the value's type, so an SvgButtonCell passes and an unrelated cell
                // type raises InvalidCastException.
                if (value != null && !value.GetType().IsAssignableFrom(typeof(SvgButtonCell)))
                    {
                    throw new InvalidCastException("Must be a SvgButtonCell");
                    }
                base.CellTemplate = value;
                }
			}

        /// <summary>
        /// Hidden from the property grid and from designer serialization. The value lives on the
        /// cell template, and reading or writing it while the template is null throws
        /// NullReferenceException.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public GdiRenderer Renderer
        {
            get
                {
                return (CellTemplate as SvgButtonCell).Renderer;
                }
            set
                {
                ((SvgButtonCell)CellTemplate).Renderer = value;
                }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public RenderingNode GraphicsRoot
			{
			get
				{
				return (CellTemplate as SvgButtonCell).GraphicsRoot;
				}
            set
                {
                (CellTemplate as SvgButtonCell).GraphicsRoot = value;
                }
			}

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string SvgSource
			{
			get
				{
				return (CellTemplate as SvgButtonCell).SvgSource;
				}
			set
				{
                (CellTemplate as SvgButtonCell).SvgSource = value;
				}
			}
	}

    public class SvgButtonGridControl : SvgButton, IDataGridViewEditingControl
        {
        /// <summary>
        /// Set by the grid through EditingControlDataGridView; OnTextChanged dereferences it on
        /// every text change.
        /// </summary>
        private DataGridView dataGridView;
        /// <summary>
        /// Set on each text change and reported through EditingControlValueChanged; it is cleared
        /// only through that property's setter.
        /// </summary>
        private bool valueChanged = false;
        private int rowIndex;
        
        
        public SvgButtonGridControl()
            {
            this.Text = "";
            }

        #region IDataGridViewEditingControl Members

        public object EditingControlFormattedValue
            {
	        get
                {
		        return this.Text;
	            }
            set
                {
                // A value that is not a string, null included, is ignored and leaves Text
                // unchanged.
                if (value is string)
	                {
                    this.Text = (string)value;
		            }
	            }
            }

        public object GetEditingControlFormattedValue(DataGridViewDataErrorContexts context)
            {
            return EditingControlFormattedValue;
            }

        /// <summary>
        /// Only the font is copied from the cell style; colors, padding and alignment stay as they
        /// were.
        /// </summary>
        public void ApplyCellStyleToEditingControl(DataGridViewCellStyle dataGridViewCellStyle)
            {
            this.Font = dataGridViewCellStyle.Font;
            }

        public int EditingControlRowIndex
            {
	        get
                {
		        return rowIndex;
	            }
            set
                {
                rowIndex = value;
	            }
            }

        public bool EditingControlWantsInputKey(Keys key, bool dataGridViewWantsInputKey)
            {
            // Masking with KeyCode drops the modifier bits, so Shift+Right or Ctrl+Home is treated
            // like the plain navigation key.
            Keys keyValue = key & Keys.KeyCode;

            switch (keyValue)
                {
                case Keys.Right:
                case Keys.Left:
                case Keys.Up:
                case Keys.Down:
                case Keys.Home:
                case Keys.End:
                case Keys.PageDown:
                case Keys.PageUp:
                    // Returning true keeps arrow, Home, End and page keys in the control. Every
                    // other key is left to the grid, whatever dataGridViewWantsInputKey says.
                    return true;
                default:
                    return false;
                }           
            }
            
        public void PrepareEditingControlForEdit(bool selectAll)
            {
            // No preparation needs to be done.
            }

        public bool RepositionEditingControlOnValueChange
            {
            get
                {
                // No repositioning needs to be done.
                return false;
                }
            }

        public DataGridView EditingControlDataGridView
            {

            get
                {
                return dataGridView;
                }
            set
                {
                dataGridView = value;
                }
            }

        public bool EditingControlValueChanged
            {
	        get
                {
		        return valueChanged;
	            }
            set
                {
                valueChanged = value;
                }
            }

        /// <summary>
        /// Returns the button's own cursor, so the editing panel shows whatever cursor the control
        /// currently has.
        /// </summary>
        public Cursor EditingPanelCursor
            {
	        get
                {
                return Cursor;
	            }
            }


        protected override void  OnTextChanged(EventArgs eventargs)
            {
 	         // Notify the DataGridView that the contents of the cell have changed.
            valueChanged = true;
            // Notifying before the base call means the grid already sees the cell as dirty when
            // TextChanged handlers run.
            this.EditingControlDataGridView.NotifyCurrentCellDirty(true);
            base.OnTextChanged(eventargs);
            }

        #endregion
        }
    }
