using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using Valvavel.Core.Presentation.VectorGraphics.SvgComponents;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.ContainerElements;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg.Rendering;

namespace Valvavel.Core.Presentation.VectorGraphics.SvgComponents
{
	/// <summary>
	/// A provider of a list box with a caption and SVG button faces.
	/// </summary>
	public class SvgCaptionListBox : System.Windows.Forms.UserControl
	{
		#region construct

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private SvgListBox svgListBox;
		private System.Windows.Forms.Panel pnlCaption;
		private System.Windows.Forms.Label lblCaption;

		/// <summary>
		/// Initializes a new instance of the SvgCaptionListBox class.
		/// </summary>
		public SvgCaptionListBox() : base()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			// AutoSize is off so the sizes assigned in OnSizeChanged are kept.
			this.pnlCaption.AutoSize = false;
			this.svgListBox.AutoSize = false;
			this.pnlCaption.Paint += new System.Windows.Forms.PaintEventHandler(this.PanelPaint);
			this.svgListBox.Paint += new System.Windows.Forms.PaintEventHandler(this.ListBoxPaint);
			lblCaption.Paint +=new PaintEventHandler(lblCaptionPaint);
		}

		#endregion

		#region methods

		private void svgListBox_Resize(object sender, System.EventArgs e)
		{
			// The caption panel always follows the list box width.
			this.pnlCaption.Width = this.svgListBox.Width;
		}

		private void ListBoxPaint(Object sender, System.Windows.Forms.PaintEventArgs e)
		{
			// Every list repaint also redraws the caption, so the shading follows the current
			// CaptionBrush.
			this.pnlCaption.Invalidate();
			this.lblCaption.Invalidate();
		}

		private void PanelPaint(Object sender, System.Windows.Forms.PaintEventArgs e)
		{
			// Without a CaptionBrush the panel keeps its plain BackColor.
			if(this.svgListBox.CaptionBrush != null)
			{
				e.Graphics.FillRectangle(svgListBox.CaptionBrush, pnlCaption.ClientRectangle);
				// The label is repainted after the fill so its text ends up on top of the shading.
				// Refresh paints at once instead of queuing.
				lblCaption.Refresh();
			}
		}
		private void lblCaptionPaint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			if(this.svgListBox.CaptionBrush != null)
			{
				// The label's whole area is filled with the caption brush before the text is
				// drawn. This hides the label's own background.
				e.Graphics.FillRectangle(svgListBox.CaptionBrush, pnlCaption.ClientRectangle);
				e.Graphics.DrawString(lblCaption.Text,this.lblCaption.Font,System.Drawing.SystemBrushes.ControlText ,this.lblCaption.Location);
			}
		}

		private void TuneCLBSize()
		{
			// The control takes the list box size plus the caption height.
			Size s = this.svgListBox.Size;
			s.Height += this.pnlCaption.Height;
			this.Size = s;
		}

		/// <summary>
		/// Do the resizings 
		/// </summary>
		/// <param name="e"></param>
		protected override void OnSizeChanged( EventArgs e )
		{
			base.OnSizeChanged( e );
			// The caption takes a sixth of the height, truncated. For a height of 149 the caption
			// is 24, and the list is 125 high at y = 29.
			this.svgListBox.Width = this.ClientRectangle.Width;
			this.pnlCaption.Height = this.ClientRectangle.Height / 6;
			this.svgListBox.Location = new System.Drawing.Point(0 , this.pnlCaption.Height + 5);
			this.svgListBox.Height = this.ClientRectangle.Height - this.pnlCaption.Height;
			// This uses the label font from before the replacement on the next line, so a new list
			// font size only affects placement on the next resize. For example, 24 - 8.25 - 13 =
			// 2.75 truncates to 2, and negative results clamp to 0.
			this.lblCaption.Location = new System.Drawing.Point(3, (int)Math.Max((this.pnlCaption.Height-this.lblCaption.Font.Size-this.lblCaption.Font.Height),0));
			// A new bold font is built on every size change to match the list's current font size.
			this.lblCaption.Font = new Font(this.svgListBox.Font.FontFamily, this.svgListBox.CurrentFontSize,FontStyle.Bold);
			this.Refresh();
		}

		/// <summary>
		/// Refresh all the content.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPaint(PaintEventArgs e)
		{
			// Base OnPaint is not called, so Paint subscribers of this control are not invoked.
			// Only the child controls are redrawn.
			this.svgListBox.Refresh();
			this.pnlCaption.Refresh();
			this.lblCaption.Refresh();
		}

		#endregion 

		#region properties

		/// <summary>
		/// Gets or sets the source.
		/// </summary>
		/// <value>The source.</value>
		[
		System.ComponentModel.Category("Data"), 
        System.ComponentModel.DefaultValue(""),
        System.ComponentModel.Description("Path to the SVG file with button face description")
			]
		public string SVGSource
		{
			get
			{
				return this.svgListBox.SVGSource;
			}
			set
			{
				this.svgListBox.SVGSource = value;
				// The control is resized after the source changes, because loading may change the
				// list box size.
				this.TuneCLBSize();
			}

		}
		/// <summary>
		/// Gets or sets the sorted mode
		/// </summary>
		/// <value>Gets or sets a value indicating whether the items in the SvgListBox are sorted alphabetically</value>
		[
		System.ComponentModel.Category("Behavior"), 
        System.ComponentModel.DefaultValue("false"),
        System.ComponentModel.Description("Gets or sets a value indicating whether the items in the SvgListBox are sorted alphabetically")
			]
		public bool Sorted
		{
			set{this.svgListBox.Sorted = value;}
			get{return this.svgListBox.Sorted;}
		}
		/// <summary>
		/// Gets the list of list items.
		/// </summary>
		/// <value>The items.</value>
		public ItemsCollection Items
		{
			get{return this.svgListBox.Items;}
		}
		/// <summary>
		/// Sets the renderer.
		/// </summary>
		/// <param name="renderer">The renderer.</param>
		public void SetRenderer(GdiRenderer renderer)
		{
			this.svgListBox.SetRenderer(renderer);
		}
		/// <summary>
		/// Gets the renderer.
		/// </summary>
		/// <returns></returns>
		public GdiRenderer GetRenderer()
		{
			return this.svgListBox.GetRenderer();
		}
		/// <summary>
		/// Gets or sets the graphics root.
		/// </summary>
		/// <value>The graphics root.</value>
		public RenderingNode GraphicsRoot
		{
			set
			{
				this.svgListBox.GraphicsRoot = value;
			}
			get
			{
				return this.svgListBox.GraphicsRoot;
			}
		}
		/// <summary>
		/// Gets or sets the selected item.
		/// </summary>
		/// <value>The selected item.</value>
		public Object SelectedItem
		{
			get{return this.svgListBox.SelectedItem;}
			set{this.svgListBox.SelectedItem = value;}
		}
		/// <summary>
		/// Gets the selected items.
		/// </summary>
		/// <value>The selected items.</value>
		public System.Collections.ArrayList SelectedItems
		{
			get{return this.svgListBox.SelectedItems;}
		}
		/// <summary>
		/// Gets or sets the index of the selected.
		/// </summary>
		/// <value>The index of the selected.</value>
		public int SelectedIndex
		{
			get{return this.svgListBox.SelectedIndex;}
			set{this.svgListBox.SelectedIndex = value;}
		}
		/// <summary>
		/// Gets the index of the selected items.
		/// </summary>
		/// <value>The index of the selected items.</value>
		public System.Collections.ArrayList SelectedItemIndices
		{
			get{return this.svgListBox.SelectedItemIndices;}
		}
		/// <summary>
		/// Gets or sets the caption.
		/// </summary>
		/// <value>The caption.</value>
		[
		System.ComponentModel.Category("Behavior"), 
        System.ComponentModel.DefaultValue(""),
        System.ComponentModel.Description("Gets or sets the caption.")
			]
		public string Caption
		{
			set{this.lblCaption.Text = value;}
			get{return this.lblCaption.Text;}
		}
		#endregion

		#region Component Designer generated code
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#endregion

		#region Windows Form Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.pnlCaption = new System.Windows.Forms.Panel();
			this.lblCaption = new System.Windows.Forms.Label();
			this.svgListBox = new Valvavel.Core.Presentation.VectorGraphics.SvgComponents.SvgListBox();
			this.pnlCaption.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnlCaption
			// 
			this.pnlCaption.BackColor = System.Drawing.SystemColors.InactiveBorder;
			this.pnlCaption.Controls.Add(this.lblCaption);
			this.pnlCaption.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlCaption.Location = new System.Drawing.Point(0, 0);
			this.pnlCaption.Name = "pnlCaption";
			this.pnlCaption.Size = new System.Drawing.Size(150, 24);
			this.pnlCaption.TabIndex = 1;
			// 
			// lblCaption
			// 
			this.lblCaption.AutoSize = true;
			this.lblCaption.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.lblCaption.Location = new System.Drawing.Point(3, 5);
			this.lblCaption.Name = "lblCaption";
			this.lblCaption.Size = new System.Drawing.Size(50, 13);
			this.lblCaption.TabIndex = 0;
			this.lblCaption.Text = "Caption";
			// 
			// svgListBox
			// 
			this.svgListBox.AutoScroll = true;
			this.svgListBox.AutoScrollMinSize = new System.Drawing.Size(100, 0);
			this.svgListBox.BackColor = System.Drawing.Color.White;
			this.svgListBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.svgListBox.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.svgListBox.GraphicsRoot = null;
			this.svgListBox.Location = new System.Drawing.Point(0, 21);
			this.svgListBox.Name = "svgListBox";
			this.svgListBox.SelectedIndex = -1;
			this.svgListBox.SelectedItem = null;
			this.svgListBox.Size = new System.Drawing.Size(150, 128);
			this.svgListBox.Sorted = false;
			this.svgListBox.TabIndex = 0;
			this.svgListBox.Resize += new System.EventHandler(this.svgListBox_Resize);
			// 
			// SvgCaptionListBox
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.pnlCaption);
			this.Controls.Add(this.svgListBox);
			this.Name = "SvgCaptionListBox";
			this.Size = new System.Drawing.Size(150, 149);
			this.pnlCaption.ResumeLayout(false);
			this.pnlCaption.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
