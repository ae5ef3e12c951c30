/*
 * Floats a borderless, topmost window around a target control so the user can move or resize that
 * control by dragging handles. The form's background colour is also its TransparencyKey, so only
 * the handle panels show. The window follows the control's screen bounds, grown by one handle size
 * on each side. It is kept there by the control's Move and SizeChanged events and by a 10 ms
 * timer. Dragging a handle runs a drag loop in which cursor movement reshapes the window. Each new
 * window bounds are then written back to the control in its parent's coordinates.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Valvavel.Core.Common.Diagnostics
{
	public class FloatingResizerForm : Form
	{
		private Control _suroundedControl;
		private Point _startPoint;
		private bool _inDrag;
		/// <summary>
		/// _resize and _relocation hold the axes that a drag adds to the size and to the location,
		/// read from the grabbed handle's Tag.
		/// </summary>
		private ChangeType _resize;
		private ChangeType _relocation;

#region Nested Types
		[Flags]
		protected enum ChangeType
		{
			None = 0,
			Horizontal = 0x1,
			Vertical = 0x2,
		}
#endregion
#region Events
		public event EventHandler SuroundedControlChanged;
#endregion
#region Constructors
		public FloatingResizerForm()
		{
			InitializeComponent();
			TopMost = true;
			this._tmrUpdate.Enabled = true;
		}
#endregion
#region Public Properties
		public Control SuroundedControl
		{
			get
			{
				return this._suroundedControl;
			}
			set
			{
				// The old control's handlers are removed before the swap, so it no longer drives
				// this form.
				if (this._suroundedControl != value)
				{
					this.OnSuroundedControlChanging();
					this._suroundedControl = value;
					this.OnSuroundedControlChanged();
				}
			}
		}
#endregion
#region Event Methods
		private void OnSuroundedControlChanging()
		{
			this.UnhookEvents();
		}

		protected virtual void OnSuroundedControlChanged()
		{
			if (this._suroundedControl != null)
			{
				this._suroundedControl.Move += this.suroundedControl_PropertyChanged;
				this._suroundedControl.SizeChanged += this.suroundedControl_PropertyChanged;
				this._suroundedControl.Disposed += this._suroundedControl_Disposed;
				// The form is placed over the control before it becomes visible, so it appears in
				// position.
				this.SizeFormToControl();
				this._tmrUpdate.Enabled = true;
				this.Visible = true;
			}
			else
			{
				this.Hide();
				this._tmrUpdate.Enabled = false;
			}
			if (this.SuroundedControlChanged != null)
				this.SuroundedControlChanged(this, new EventArgs());
		}
#endregion
#region Private Methods

		private void UnhookEvents()
		{
			if (this._suroundedControl != null && !this._suroundedControl.IsDisposed)
			{
				this._suroundedControl.Move -= this.suroundedControl_PropertyChanged;
				this._suroundedControl.SizeChanged -= this.suroundedControl_PropertyChanged;
				this._suroundedControl.Disposed -= this._suroundedControl_Disposed;
			}
		}
#endregion
#region Event Handlers
		private void suroundedControl_PropertyChanged(object sender, EventArgs e)
		{
			this.SizeFormToControl();
		}

		/// <summary>
		/// Clearing the property unhooks the handlers, hides the form and stops the timer.
		/// </summary>
		private void _suroundedControl_Disposed(object sender, EventArgs e)
		{
			this.SuroundedControl = null;
		}

		private void Movers_MouseMove(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				this._startPoint = Cursor.Position;
				Control control = (Control) sender;
				string strMode = control.Tag.ToString();

				// Tag holds two digits, each a ChangeType value from 0 to 3: the first gives the
				// axes to resize, the second the axes to move; for example "12" on the top-right
				// handle grows the width and moves the top edge.
				this._resize = (ChangeType) int.Parse(strMode.Substring(0, 1), System.Globalization.CultureInfo.InvariantCulture);
				this._relocation = (ChangeType) int.Parse(strMode.Substring(1, 1), System.Globalization.CultureInfo.InvariantCulture);

				this._inDrag = true;

				// DoDragDrop blocks until the button is released; meanwhile GiveFeedback and the
				// timer call ExecuteResize, and _inDrag is true only for that span.
				control.DoDragDrop(this, DragDropEffects.Move);

				this._inDrag = false;
			}
		}

		private void Movers_GiveFeedback(object sender, GiveFeedbackEventArgs e)
		{
			// Shows the handle's own cursor instead of the drag-and-drop cursors.
			e.UseDefaultCursors = false;
			Cursor.Current = ((Control) sender).Cursor;
			this.ExecuteResize();
		}

		/// <summary>
		/// Applies only the cursor movement since the last call, because the start point is reset
		/// each time. Width is size minus translation, so a moved edge also changes the size. On
		/// the top-left handle ("03"), a move of (-5,-3) shifts the form by (-5,-3) and makes it 5
		/// wider and 3 taller, keeping the bottom-right corner fixed. On "33", size and translation
		/// cancel, giving a pure move.
		/// </summary>
		private void ExecuteResize()
		{
			Point point = Cursor.Position;
			Point offset = point;
			offset.Offset(-this._startPoint.X, -this._startPoint.Y);
			this._startPoint = point;

			Point translation = new Point(0, 0);
			Point size = new Point(this.Width, this.Height);

			if ((this._resize & ChangeType.Horizontal) == ChangeType.Horizontal)
			{
				size.X += offset.X;
			}
			if ((this._resize & ChangeType.Vertical) == ChangeType.Vertical)
			{
				size.Y += offset.Y;
			}
			if ((this._relocation & ChangeType.Horizontal) == ChangeType.Horizontal)
			{
				translation.X += offset.X;
			}
			if ((this._relocation & ChangeType.Vertical) == ChangeType.Vertical)
			{
				translation.Y += offset.Y;
			}

			Rectangle bounds = this.Bounds;
			bounds.X += translation.X;
			bounds.Y += translation.Y;
			bounds.Width = size.X - translation.X;
			bounds.Height = size.Y - translation.Y;
			this.Bounds = bounds;

			this.SizeControlToForm();
		}


		private void Form_Shown(object sender, EventArgs e)
		{
			this.SizeFormToControl();
		}

		private void Form_Resize(object sender, EventArgs e)
		{
			// Centres the middle edge handles; with a width of 64 and a handle width of 8, the top
			// and bottom handles sit at left 28.
			this._p32.Left = this._p12.Left = (this.Width - this._p12.Width) / 2;
			this._p21.Top = this._p23.Top = (this.Height - this._p21.Height) / 2;
		}

		/// <summary>
		/// Converts the control's parent-relative bounds to screen coordinates and grows them by
		/// one handle on each side.
		/// </summary>
		private void SizeFormToControl()
		{
			if (this._suroundedControl != null)
			{
				Rectangle bounds = this._suroundedControl.Bounds;
				if (this._suroundedControl.Parent != null) 
					bounds.Location = this._suroundedControl.Parent.PointToScreen(bounds.Location);
				bounds.X -= this._p11.Width;
				bounds.Y -= this._p11.Height;
				bounds.Width += this._p33.Width * 2;
				bounds.Height += this._p33.Height * 2;
				this.Bounds = bounds;
			}
		}

		/// <summary>
		/// Does the reverse of SizeFormToControl: screen bounds go back to parent client
		/// coordinates, shrunk by the handle margin.
		/// </summary>
		private void SizeControlToForm()
		{
			if (this._suroundedControl != null)
			{
				Rectangle bounds = this.Bounds;
				if (this._suroundedControl.Parent != null) 
					bounds.Location = this._suroundedControl.Parent.PointToClient(bounds.Location);
				bounds.X += this._p11.Width;
				bounds.Y += this._p11.Height;
				bounds.Width -= this._p33.Width * 2;
				bounds.Height -= this._p33.Height * 2;
				this._suroundedControl.Bounds = bounds;
			}
		}

		/// <summary>
		/// The timer also catches changes that raise no Move or SizeChanged on the control, such as
		/// its parent moving on screen.
		/// </summary>
		private void UpdateTimer_Tick(object sender, EventArgs e)
		{
			if (this._inDrag)
				this.ExecuteResize();
			if (this._suroundedControl != null && !this._suroundedControl.IsDisposed)
				this.SizeFormToControl();
		}

		protected override void Dispose(bool disposing)
		{
			// Clearing the target first unhooks this form's handlers from the control.
			if (disposing)
				this.SuroundedControl = null;
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}
#endregion
#region Windows Form Designer generated code
		private System.ComponentModel.IContainer components;
		private Panel _p11;
		private Panel _p13;
		private Panel _p12;
		private Panel _p33;
		private Panel _p23;
		private Panel _p32;
		private Panel _p31;
		private Panel _p21;
		private Panel _pResize;
		private System.Windows.Forms.Timer _tmrUpdate;

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this._p11 = new System.Windows.Forms.Panel();
			this._p13 = new System.Windows.Forms.Panel();
			this._p12 = new System.Windows.Forms.Panel();
			this._p33 = new System.Windows.Forms.Panel();
			this._p23 = new System.Windows.Forms.Panel();
			this._p32 = new System.Windows.Forms.Panel();
			this._p31 = new System.Windows.Forms.Panel();
			this._p21 = new System.Windows.Forms.Panel();
			this._pResize = new System.Windows.Forms.Panel();
			this._tmrUpdate = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// _p11
			// 
			this._p11.BackColor = System.Drawing.Color.White;
			this._p11.BorderStyle = BorderStyle.FixedSingle;
			this._p11.Cursor = System.Windows.Forms.Cursors.SizeNWSE;
			this._p11.Location = new System.Drawing.Point(0, 0);
			this._p11.Name = "_p11";
			this._p11.Size = new System.Drawing.Size(8, 8);
			this._p11.TabIndex = 0;
			this._p11.Tag = "03";
			this._p11.MouseMove += Movers_MouseMove;
			this._p11.GiveFeedback += Movers_GiveFeedback;
			// 
			// _p13
			// 
			this._p13.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
			this._p13.BackColor = System.Drawing.Color.White;
			this._p13.BorderStyle = BorderStyle.FixedSingle;
			this._p13.Cursor = System.Windows.Forms.Cursors.SizeNESW;
			this._p13.Location = new System.Drawing.Point(56, 0);
			this._p13.Name = "_p13";
			this._p13.Size = new System.Drawing.Size(8, 8);
			this._p13.TabIndex = 1;
			this._p13.Tag = "12";
			this._p13.MouseMove += Movers_MouseMove;
			this._p13.GiveFeedback += Movers_GiveFeedback;
			// 
			// _p12
			// 
			this._p12.BackColor = System.Drawing.Color.White;
			this._p12.BorderStyle = BorderStyle.FixedSingle;
			this._p12.Cursor = System.Windows.Forms.Cursors.SizeNS;
			this._p12.Location = new System.Drawing.Point(28, 0);
			this._p12.Name = "_p12";
			this._p12.Size = new System.Drawing.Size(8, 8);
			this._p12.TabIndex = 2;
			this._p12.Tag = "02";
			this._p12.MouseMove += Movers_MouseMove;
			this._p12.GiveFeedback += Movers_GiveFeedback;
			// 
			// _p33
			// 
			this._p33.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this._p33.BackColor = System.Drawing.Color.White;
			this._p33.BorderStyle = BorderStyle.FixedSingle;
			this._p33.Cursor = System.Windows.Forms.Cursors.SizeNWSE;
			this._p33.Location = new System.Drawing.Point(56, 56);
			this._p33.Name = "_p33";
			this._p33.Size = new System.Drawing.Size(8, 8);
			this._p33.TabIndex = 1;
			this._p33.Tag = "30";
			this._p33.MouseMove += Movers_MouseMove;
			this._p33.GiveFeedback += Movers_GiveFeedback;
			// 
			// _p23
			// 
			this._p23.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this._p23.BackColor = System.Drawing.Color.White;
			this._p23.BorderStyle = BorderStyle.FixedSingle;
			this._p23.Cursor = System.Windows.Forms.Cursors.SizeWE;
			this._p23.Location = new System.Drawing.Point(56, 28);
			this._p23.Name = "_p23";
			this._p23.Size = new System.Drawing.Size(8, 8);
			this._p23.TabIndex = 3;
			this._p23.Tag = "10";
			this._p23.MouseMove += Movers_MouseMove;
			this._p23.GiveFeedback += Movers_GiveFeedback;
			// 
			// _p32
			// 
			this._p32.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this._p32.BackColor = System.Drawing.Color.White;
			this._p32.BorderStyle = BorderStyle.FixedSingle;
			this._p32.Cursor = System.Windows.Forms.Cursors.SizeNS;
			this._p32.Location = new System.Drawing.Point(28, 56);
			this._p32.Name = "_p32";
			this._p32.Size = new System.Drawing.Size(8, 8);
			this._p32.TabIndex = 4;
			this._p32.Tag = "20";
			this._p32.MouseMove += Movers_MouseMove;
			this._p32.GiveFeedback += Movers_GiveFeedback;
			// 
			// _p31
			// 
			this._p31.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this._p31.BackColor = System.Drawing.Color.White;
			this._p31.BorderStyle = BorderStyle.FixedSingle;
			this._p31.Cursor = System.Windows.Forms.Cursors.SizeNESW;
			this._p31.Location = new System.Drawing.Point(0, 56);
			this._p31.Name = "_p31";
			this._p31.Size = new System.Drawing.Size(8, 8);
			this._p31.TabIndex = 5;
			this._p31.Tag = "21";
			this._p31.MouseMove += Movers_MouseMove;
			this._p31.GiveFeedback += Movers_GiveFeedback;
			// 
			// _p21
			// 
			this._p21.BackColor = System.Drawing.Color.White;
			this._p21.BorderStyle = BorderStyle.FixedSingle;
			this._p21.Cursor = System.Windows.Forms.Cursors.SizeWE;
			this._p21.Location = new System.Drawing.Point(0, 28);
			this._p21.Name = "_p21";
			this._p21.Size = new System.Drawing.Size(8, 8);
			this._p21.TabIndex = 6;
			this._p21.Tag = "01";
			this._p21.MouseMove += Movers_MouseMove;
			this._p21.GiveFeedback += Movers_GiveFeedback;
			// 
			// _pResize
			// 
			this._pResize.BackColor = System.Drawing.Color.FromArgb(128, 128, 255);
			this._pResize.BorderStyle = BorderStyle.Fixed3D;
			this._pResize.Cursor = System.Windows.Forms.Cursors.SizeAll;
			this._pResize.Location = new System.Drawing.Point(8, 0);
			this._pResize.Name = "_pResize";
			this._pResize.Size = new System.Drawing.Size(12, 12);
			this._pResize.TabIndex = 7;
			this._pResize.Tag = "33";
			this._pResize.MouseMove += Movers_MouseMove;
			this._pResize.GiveFeedback += Movers_GiveFeedback;
			// 
			// _tmrUpdate
			// 
			this._tmrUpdate.Interval = 10;
			this._tmrUpdate.Tick += UpdateTimer_Tick;
			// 
			// FloatingResizerForm
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			BackColor = System.Drawing.Color.FromArgb(221, 0, 221);
			ClientSize = new System.Drawing.Size(64, 64);
			ControlBox = false;
			this.Controls.Add(this._pResize);
			this.Controls.Add(this._p21);
			this.Controls.Add(this._p31);
			this.Controls.Add(this._p32);
			this.Controls.Add(this._p23);
			this.Controls.Add(this._p33);
			this.Controls.Add(this._p12);
			this.Controls.Add(this._p13);
			this.Controls.Add(this._p11);
			FormBorderStyle = FormBorderStyle.None;
			Name = "FloatingResizerForm";
			ShowInTaskbar = false;
			Text = string.Empty;
			TransparencyKey = System.Drawing.Color.FromArgb(221, 0, 221);
			this.Resize += Form_Resize;
			Shown += Form_Shown;
			this.ResumeLayout(false);
		}
#endregion
	}
}
