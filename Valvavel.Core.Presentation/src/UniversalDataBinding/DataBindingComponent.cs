/*
 * Keeps one binding spec per component and binds each through a single
 * DefaultBindingImplementation against the model of an IModelProvider. A spec set before any model
 * exists is only stored; when the provider is assigned or raises ModelChanged, ApplyModel hands
 * the new model to the runtime and rebinds every stored spec. The first control given a spec that
 * can find its form supplies the runtime's ParentForm. The action, command and rebinding calls go
 * straight to the runtime.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace Valvavel.Core.Presentation.UniversalDataBinding
{
    /// <summary>
    /// Extender component that gives every component of a screen the LuxDataBinding property (a binding
    /// spec such as "Text=Customer.Name;Click=Save") and binds those specs through a
    /// <see cref="DefaultBindingImplementation"/> to the model of its <see cref="ModelProvider"/>.
    /// </summary>
    [ProvideProperty("LuxDataBinding", typeof(Component))]
    public class DataBindingComponent : Component, IExtenderProvider, ILuxDataBinding
    {
        private Dictionary<Component, string> _bindingSpecs = new Dictionary<Component, string>();
        private DefaultBindingImplementation _bindingRuntime;
        private IModelProvider _modelProvider;
        private EventHandler<ModelChangedEventArgs> _modelProvider_ModelChanged;

        public DataBindingComponent()
        {
            _bindingRuntime = new DefaultBindingImplementation(DesignMode, null, null);
            // The delegate is cached so the same instance is added to and removed from each
            // provider's ModelChanged.
            _modelProvider_ModelChanged = ModelProviderModelChanged;
        }

        public DataBindingComponent(IContainer container)
            : this()
        {
            // Adding to the container sites the component and ties its disposal to the container.
            container.Add(this);
        }

        /// <summary>
        /// The runtime the specs are bound with (e.g. to register further property extenders).
        /// </summary>
        public IBindingRuntime BindingRuntime
        {
            get { return _bindingRuntime; }
        }

        public bool CanExtend(object extendee)
        {
            // Any component except this extender itself gets the property.
            return extendee is Component && extendee != this;
        }

        [DefaultValue(null)]
        public string GetLuxDataBinding(Component component)
        {
            string bindingSpec;
            // A component with no stored spec returns null.
            _bindingSpecs.TryGetValue(component, out bindingSpec);
            return bindingSpec;
        }

        /// <summary>
        /// Keeps the spec and binds it at once when a model is there, else when the model comes.
        /// </summary>
        public void SetLuxDataBinding(Component c, string bindingSpec)
        {
            // The spec is stored even when no model is there yet, so ApplyModel can bind it later.
            _bindingSpecs[c] = bindingSpec;

            Control control = c as Control;
            // FindForm returns null for a control not yet on a form; a later call with another
            // control then tries again.
            if (_bindingRuntime.ParentForm == null && control != null)
                _bindingRuntime.ParentForm = control.FindForm();

            if (_bindingRuntime.Model != null)
                _bindingRuntime.PerformWinFormDataBinding(c, bindingSpec);
        }

        public IModelProvider ModelProvider
        {
            get { return _modelProvider; }
            set
            {
                // The old provider is unhooked first, so it can no longer trigger ApplyModel.
                if (_modelProvider != null)
                    _modelProvider.ModelChanged -= _modelProvider_ModelChanged;

                _modelProvider = value;

                if (_modelProvider != null)
                {
                    _modelProvider.ModelChanged += _modelProvider_ModelChanged;
                    // Setting the provider to null leaves the runtime's current model in place.
                    ApplyModel();
                }
            }
        }

        public INotificationDictionary NotificationDictionary
        {
            get { return _bindingRuntime.NotificationDictionary; }
            set { _bindingRuntime.NotificationDictionary = value; }
        }

        public void RunAction(string actionName)
        {
            _bindingRuntime.RunAction(actionName);
        }

        public void RunCommand(string commandName)
        {
            _bindingRuntime.RunCommand(commandName);
        }

        public void UpdateBinding(string bindingName)
        {
            _bindingRuntime.UpdateBinding(bindingName);
        }

        public void MakeReBinding(string bindingName)
        {
            _bindingRuntime.MakeReBinding(bindingName);
        }

        public void DependentBinding(string bindingName, bool makeReBinding)
        {
            _bindingRuntime.PerformDependentBinding(bindingName, makeReBinding);
        }

        private void ModelProviderModelChanged(object sender, ModelChangedEventArgs e)
        {
            ApplyModel();
        }

        /// <summary>
        /// Hands the provider's model to the runtime and binds every kept spec against it.
        /// </summary>
        private void ApplyModel()
        {
            _bindingRuntime.Model = _modelProvider.Model;
            // A null model is still handed to the runtime, but no spec is bound against it.
            if (_bindingRuntime.Model == null)
                return;

            // The loop runs over a copy, so changes to _bindingSpecs made while binding do not
            // break the enumeration.
            foreach (KeyValuePair<Component, string> bindingSpec in new List<KeyValuePair<Component, string>>(_bindingSpecs))
                _bindingRuntime.PerformWinFormDataBinding(bindingSpec.Key, bindingSpec.Value);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unhooking the provider before disposing the runtime keeps a late ModelChanged
                // from binding through a disposed runtime.
                ModelProvider = null;
                _bindingRuntime.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
