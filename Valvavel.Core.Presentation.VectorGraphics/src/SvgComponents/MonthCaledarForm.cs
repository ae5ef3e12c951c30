/*
 * Hosts a MonthCalendar in a borderless form that has no icon and stays out of the taskbar. The
 * form re-raises the calendar's DateSelected and DateChanged events with itself as sender, so
 * callers subscribe to the form instead of the inner control. Pressing Space inside the calendar
 * counts as a selection: it raises DateSelected with the current range and then hides the form.
 */
#region Using directives

using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

#endregion

namespace Valvavel.Core.Presentation.VectorGraphics.SvgComponents
{
    /// <summary>
    /// Borderless form hosting a month calendar.
    /// </summary>
    public class MonthCaledarForm : Form
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        private System.Windows.Forms.MonthCalendar m_MonthCalendar;

        /// <summary>
        /// Occurs when a date has been selected.
        /// </summary>
        public event EventHandler<DateRangeEventArgs> DateSelected;

        /// <summary>
        /// Occurs when the date has changed.
        /// </summary>
        public event EventHandler<DateRangeEventArgs> DateChanged;

        #region construction and destruction

        /// <summary>
        /// Initializes a new instance of the MonthCaledarForm class.
        /// </summary>
        public MonthCaledarForm() 
            : base()
        {
            InitializeComponent();

            // These handlers are attached only after InitializeComponent, because the calendar
            // field is still null before that call.
            m_MonthCalendar.DateSelected += new DateRangeEventHandler(OnDateSelected);
            m_MonthCalendar.DateChanged += new DateRangeEventHandler(OnDateChanged);
        }

        #endregion

        #region event handling

        private void OnDateChanged(object sender, DateRangeEventArgs e)
        {
            // Nothing is raised when no handler is attached.
            if (DateChanged != null)
                DateChanged(this, e);
        }

        private void OnDateSelected(object sender, DateRangeEventArgs e)
        {
            if (DateSelected != null)
                DateSelected(this, e);
        }

        private void OnKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // KeyData includes modifier keys, so Shift+Space or Ctrl+Space does not match and is
            // not treated as a selection.
            if (e.KeyData == System.Windows.Forms.Keys.Space) 
            {
                // The calendar's SelectionStart and SelectionEnd are passed through the same
                // forwarding path as a mouse selection, so subscribers see the form as the sender.
                this.OnDateSelected(this.m_MonthCalendar, 
                    new DateRangeEventArgs(this.m_MonthCalendar.SelectionStart, this.m_MonthCalendar.SelectionEnd ));

                // The form is hidden, not closed, so it is not disposed and can be shown again.
                Visible = false;
            }
        }
        #endregion

        #region Dispose

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_MonthCalendar = new System.Windows.Forms.MonthCalendar();
            this.SuspendLayout();
            // 
            // m_MonthCalendar
            // 
            this.m_MonthCalendar.BackColor = System.Drawing.SystemColors.Window;
            this.m_MonthCalendar.Location = new System.Drawing.Point(0, 0);
            this.m_MonthCalendar.Margin = new System.Windows.Forms.Padding(7, 7, 7, 7);
            this.m_MonthCalendar.Name = "m_MonthCalendar";
            this.m_MonthCalendar.ShowToday = false;
            this.m_MonthCalendar.TabIndex = 0;
            this.m_MonthCalendar.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
            // 
            // MonthCaledarForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(164, 155);
            this.Controls.Add(this.m_MonthCalendar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.Name = "MonthCaledarForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "MonthCaledarForm";
            this.ResumeLayout(false);

        }
        #endregion
    }
}
