using System;
using System.Text;
using System.Windows.Forms;
using System.ComponentModel;

namespace Valvavel.Core.Presentation.UniversalDataBinding
{
    public partial class ControlBindingSubPropertyWrapper
    {
        private static char _propertyDelimenter = '.';
        private Control _bindingControl;
        private string _propertyName;
        private object _latestBindingSubPropertyValue;
        private Control _parentForm;

        public bool EventFire { get; set; }

        [Bindable(true)]
        public object BindingSubProperty
        {
            get
            {
                return GetSubPropertyValue(_bindingControl, _propertyName);
            }
            set
            {
                if(EventFire == true)
                {
                    return;
                }

                SetSubPropertyBinding(_bindingControl, _propertyName, value);

                if (_latestBindingSubPropertyValue != null)
                {
                    if (!_latestBindingSubPropertyValue.Equals(value))
                    {
                        _latestBindingSubPropertyValue = value;
                        this.OnBindingSubPropertyChanged(EventArgs.Empty);
                    }
                }
                else
                {
                    _latestBindingSubPropertyValue = value;
                    this.OnBindingSubPropertyChanged(EventArgs.Empty);
                }
            }
        }

        public static char PropertyDelimenter
        {
            get { return _propertyDelimenter; }
        }

        void OnPaintParentForm(object sender, EventArgs e)
        {
            if (!Equals(_latestBindingSubPropertyValue, this.BindingSubProperty))
            {
                _latestBindingSubPropertyValue = this.BindingSubProperty;
                EventFire = true;
                this.OnBindingSubPropertyChanged(EventArgs.Empty);
                EventFire = false;
            }
        }

        #region BindingSubPropertyChanged event
        private static readonly object _eventBindingSubPropertyChanged = new object();

        /// <summary>   
        /// Occurs when BindingSubProperty changed. 
        /// </summary> 
        public event EventHandler BindingSubPropertyChanged
        {
            add { Events.AddHandler(_eventBindingSubPropertyChanged, value); }
            remove { Events.RemoveHandler(_eventBindingSubPropertyChanged, value); }
        }

        /// <summary> 
        /// Raises the <see cref="BindingSubPropertyChanged"/> event. 
        /// </summary> 
        /// <param name="e">An 
        /// <see cref="EventArgs"/> 
        /// that contains the event data.</param>
        public virtual void OnBindingSubPropertyChanged(EventArgs e)
        {
            EventHandler handler = Events[_eventBindingSubPropertyChanged] as EventHandler;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        #endregion
        
        public ControlBindingSubPropertyWrapper(Control control, string propertyName)
        {
            _bindingControl = control;
            _propertyName = propertyName;
        }

        public void AddEventToParentForm(Control parentForm)
        {
            if (parentForm == null)
                return;

            if (_parentForm != null)
                _parentForm.Paint -= new PaintEventHandler(OnPaintParentForm);
            _parentForm = parentForm;
            parentForm.Paint += new PaintEventHandler(OnPaintParentForm);
        }

        private object GetSubPropertyValue(object bindingControl, string propertyName)
        {
            if (propertyName.Contains("."))
            {
                string[] propertyNames = propertyName.Split(PropertyDelimenter);
                PropertyDescriptor pd = TypeDescriptor.GetProperties(bindingControl)[propertyNames[0]];

                if (pd == null)
                    return null;

                StringBuilder subPropertyName = new StringBuilder();

                for (int i = 1; i < propertyNames.Length; i++)
                {
                    if (i > 1)
                        subPropertyName.Append(PropertyDelimenter);
                    subPropertyName.Append(propertyNames[i]);
                }

                return GetSubPropertyValue(pd.GetValue(bindingControl), subPropertyName.ToString());
            }
            else
            {
                PropertyDescriptor pd = TypeDescriptor.GetProperties(bindingControl)[propertyName];
                if (pd == null)
                    return null;

                return pd.GetValue(bindingControl);
            }
        }

        private void SetSubPropertyBinding(object bindingControl, string propertyName, object value)
        {
            if (propertyName.Contains("."))
            {
                string[] propertyNames = propertyName.Split(PropertyDelimenter);
                PropertyDescriptor pd = TypeDescriptor.GetProperties(bindingControl)[propertyNames[0]];

                if (pd != null)
                {
                    StringBuilder subPropertyName = new StringBuilder();

                    for (int i = 1; i < propertyNames.Length; i++)
                    {
                        if (i > 1)
                            subPropertyName.Append(PropertyDelimenter);
                        subPropertyName.Append(propertyNames[i]);
                    }

                    SetSubPropertyBinding(pd.GetValue(bindingControl), subPropertyName.ToString(), value);
                }
            }
            else
            {
                PropertyDescriptor pd = TypeDescriptor.GetProperties(bindingControl)[propertyName];
                if (pd != null)
                {
                    try
                    {
                        pd.SetValue(bindingControl, value);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
    }
}
