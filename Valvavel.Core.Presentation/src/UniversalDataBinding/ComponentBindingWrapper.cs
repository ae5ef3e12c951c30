/*
 * Exposes one named public property of a wrapped component as BindingProperty on a Control, so it
 * can take part in binding and raise change notifications. The property is looked up by reflection
 * on every get and set; when the name is not found, reads return null and writes do nothing.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace Valvavel.Core.Presentation.UniversalDataBinding
{
    public class ComponentBindingWrapper : Control, INotifyPropertyChanged
    {
        Component _bindingComponent;
        string _propertyName;

        public event PropertyChangedEventHandler PropertyChanged;

        public object BindingProperty
        {
            get
            {
                System.Reflection.PropertyInfo pi = _bindingComponent.GetType().GetProperty(_propertyName);

                if (pi != null)
                {
                    return pi.GetValue(_bindingComponent, null);
                }
                else
                {
                    return null;
                }
            }
            set
            {
                System.Reflection.PropertyInfo pi = _bindingComponent.GetType().GetProperty(_propertyName);

                if (pi != null)
                {
                    pi.SetValue(_bindingComponent, value, null);
                    // PropertyChanged is raised only after a successful write, with the wrapped
                    // component as sender and the wrapped property's name rather than
                    // BindingProperty.
                    OnPropertyChanged(_propertyName);
                }
            }
        }

        public ComponentBindingWrapper(Component bindingComponent, string propertyName)
        {
            _bindingComponent = bindingComponent;
            _propertyName = propertyName;
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(_bindingComponent, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
