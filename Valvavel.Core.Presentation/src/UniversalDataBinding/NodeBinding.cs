using System;
using System.Windows.Forms;

namespace Valvavel.Core.Presentation.UniversalDataBinding
{
    /// <summary>
    /// Binds one control property to a property path of a data source object through a Windows Forms
    /// <see cref="Binding"/>; a binding the property had before is replaced.
    /// </summary>
    internal class NodeBinding : IDisposable
    {
        private Control _control;
        private Binding _binding;

        public NodeBinding(Control control, string propertyName, string bindingPropertyPath, object bindingParentObject)
        {
            _control = control;
            foreach (Binding old in control.DataBindings)
            {
                if (old.PropertyName == propertyName)
                {
                    control.DataBindings.Remove(old);
                    break;
                }
            }
            _binding = new Binding(propertyName, bindingParentObject, bindingPropertyPath);
            control.DataBindings.Add(_binding);
        }

        public void Dispose()
        {
            if (_control != null && _binding.Control == _control)
                _control.DataBindings.Remove(_binding);
            _control = null;
        }
    }
}
