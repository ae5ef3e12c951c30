using System.ComponentModel;
using System.Windows.Forms;

namespace Valvavel.Core.Presentation.UniversalDataBinding
{
    /// <summary>
    /// Sets an extender property (the one the provider's ProvideProperty names, as registered by
    /// DefaultBindingImplementation.RegisterPropertyExtender) of a control from a source property.
    /// </summary>
    internal class PropertyExtenderBinding
    {
        private object _bindingSource;
        private string _bindingPropertyName;
        private IExtenderProvider _extenderProvider;
        private Control _control;

        public PropertyExtenderBinding(object bindingSource, string bindingPropertyName, IExtenderProvider extenderProvider, Control control)
        {
            _bindingSource = bindingSource;
            _bindingPropertyName = bindingPropertyName;
            _extenderProvider = extenderProvider;
            _control = control;
        }

        /// <summary>
        /// Copies the source value into the control's extender property by the provider's "Set" method.
        /// </summary>
        public void DataBind()
        {
            ProvidePropertyAttribute attribute = (ProvidePropertyAttribute)_extenderProvider.GetType().GetCustomAttributes(typeof(ProvidePropertyAttribute), true)[0];
            object value = _bindingSource.GetType().GetProperty(_bindingPropertyName).GetValue(_bindingSource, null);
            _extenderProvider.GetType().GetMethod("Set" + attribute.PropertyName).Invoke(_extenderProvider, new object[] { _control, value });
        }
    }
}
