using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Valvavel.Core.Presentation.UniversalDataBinding.Properties;

namespace Valvavel.Core.Presentation.UniversalDataBinding
{
    /// <summary>
    /// Module to reflect functions of binding model runtime
    /// </summary>
    public class DefaultBindingImplementation : IBindingRuntime, IPropertyExtendersContainer, IDisposable
    {
        /// <summary>
        /// Once set, it is never cleared. After Dispose every guarded member throws
        /// ObjectDisposedException.
        /// </summary>
        private bool _disposed;
        private INotificationDictionary _notificationDictionary;
        private IModel _model;
        /// <summary>
        /// There is at most one entry per component. Keys compare by reference, since Component
        /// does not override equality.
        /// </summary>
        private Dictionary<Component, ComponentBindingEntry> _bindingEntries;
        /// <summary>
        /// List of service components implementing extender properties
        /// </summary>
        private Dictionary<string, Component> _serviceComponents;
        /// <summary>
        /// Parent form containing all binded components
        /// </summary>
        private Form _parentForm;

        /// <summary>
        /// Handlers are held in fields so that subscribing and unsubscribing always use the same
        /// delegate instances.
        /// </summary>
        private EventHandler<ActionChangedEventArgs> _actions_Changed;
        private EventHandler<ActionEventArgs> _action_Execute;
        private EventHandler<BindingsChangedEventArgs> _bindings_Changed;
        private EventHandler<NotificationChangedEventArgs> _commands_Changed;
        private EventHandler<NotificationEventArgs> _command_Execute;
        private EventHandler<ModelChangedEventArgs> _model_Changed;

        private Dictionary<Component, ComponentBindingEntry> BindingEntries
        {
            get { return _bindingEntries; }
        }

        private bool _isDesignMode = true;

        /// <summary>
        /// Fields are assigned directly, bypassing the Model and NotificationDictionary setters, so
        /// this constructor attaches no event handlers to the model or the notifications.
        /// </summary>
        public DefaultBindingImplementation(bool isDesignMode, IModel model, 
            INotificationDictionary notificationDictionary)
	    {
            _actions_Changed = ActionsChanged;
            _action_Execute = ActionExecute;
            _bindings_Changed = BindingsChanged;
            _commands_Changed = CommandsChanged;
            _command_Execute = CommandExecute;
            _model_Changed = ModelChanged;

            _serviceComponents = new Dictionary<string, Component>();

            _isDesignMode = isDesignMode;

            _model = model;
            _notificationDictionary = notificationDictionary;

            _bindingEntries = new Dictionary<Component, ComponentBindingEntry>();
        }

        #region IDataRuntime Members

	    /// <summary>
	    /// Gets the action dictionary.
	    /// </summary>
	    /// <value>The action dictionary.</value>
	    public IActionDictionary ActionDictionary
	    {
            get
            {
                CheckIfObjectIsDisposed();
                // Both dictionaries come from the current model. A null model throws
                // ArgumentException rather than returning null.
                if (Model == null)
                {
                    throw new ArgumentException(Resources.ModelNullException);
                }

                return _model.ActionDictionary;
            }
        }

	    /// <summary>
	    /// Gets the binding dictionary.
	    /// </summary>
	    /// <value>The binding dictionary.</value>
	    public IBindingDictionary BindingDictionary
	    {
            get
            {
                CheckIfObjectIsDisposed();
                if (Model == null)
                {
                    throw new ArgumentException(Resources.ModelNullException);
                }

                return _model.BindingDictionary;
            }
        }

        /// <summary>
        /// Gets the notification dictionary
        /// </summary>
        /// <value></value>
        public INotificationDictionary NotificationDictionary
        {
            get
            {
                CheckIfObjectIsDisposed();
                return _notificationDictionary;
            }
            set
            {
                CheckIfObjectIsDisposed();
                // The old dictionary is detached before the field is replaced. At this point
                // NotificationDictionary still returns the old instance.
                if(_notificationDictionary != null)
                {
                    _notificationDictionary.Changed -= _commands_Changed;

                    IActionSupport runnableModelCommands = NotificationDictionary as IActionSupport;
                    if(runnableModelCommands != null)
                        runnableModelCommands.ExecuteRequest -= _action_Execute;
                }

                _notificationDictionary = value;

                if(_notificationDictionary != null)
                {
                    _notificationDictionary.Changed += _commands_Changed;

                    // Now read again after assignment, so this casts the new dictionary.
                    IActionSupport runnableModelCommands = NotificationDictionary as IActionSupport;
                    if(runnableModelCommands != null)
                        runnableModelCommands.ExecuteRequest += _action_Execute;
                }
            }
        }

	    /// <summary>
	    /// Gets or sets the model.
	    /// </summary>
	    /// <value>The model.</value>
	    public IModel Model
	    {
            get
            {
                CheckIfObjectIsDisposed();
                return _model;
            }
            set
            {
                CheckIfObjectIsDisposed();
                // The old model must be detached before _model changes. ActionDictionary and
                // BindingDictionary read _model, so after the assignment they would return the new
                // model's dictionaries.
                if(_model != null)
                {
					INotificationSupport runnableModelActions = _model as INotificationSupport;
                    if(runnableModelActions != null)
                        runnableModelActions.ExecuteRequest -= _command_Execute;

                    ActionDictionary.Changed -= _actions_Changed;

                    BindingDictionary.Changed -= _bindings_Changed;

                    runnableModelActions = _model as INotificationSupport;
                    if(runnableModelActions != null)
                        runnableModelActions.ExecuteRequest -= _command_Execute;
                }

                _model = value;

                // Setting null only detaches. Afterwards, members that read ActionDictionary or
                // BindingDictionary throw until a model is set.
                if(_model != null)
                {
					INotificationSupport runnableModelActions = _model as INotificationSupport;
                    if(runnableModelActions != null)
                        runnableModelActions.ExecuteRequest += _command_Execute;

                    ActionDictionary.Changed += _actions_Changed;

                    BindingDictionary.Changed += _bindings_Changed;
                }
            }
        }

        #endregion

        #region IBindingRuntime Members

	    /// <summary>
	    /// Performs the win form data binding.
	    /// </summary>
	    /// <param name="bindingSpec">The binding spec.</param>
	    public void PerformWinFormDataBinding(Component component, string bindingSpec)
	    {
            CheckIfObjectIsDisposed();
            if(component == null)
                throw new ArgumentNullException("component");

            // we do not have binding spec so we need to detach any
            // binding assigned to that component
            if(bindingSpec == null || bindingSpec.Length == 0)
            {
                // Removing an unknown component is a no-op. A known entry has its action handlers
                // removed and is disposed before the map entry is dropped.
                ComponentBindingEntry removedEntry = GetBindingEntry(component);
                if(removedEntry != null)
                {
                    removedEntry.RemoveActionAssign();
                    removedEntry.Dispose();
                }
                BindingEntries.Remove(component);
                return;
            }

            ComponentBindingEntry bindingEntry = GetBindingEntry(component);
            if(bindingEntry == null)
            {
                bindingEntry = new ComponentBindingEntry(component, bindingSpec, this);
                BindingEntries[component] = bindingEntry;
            }
            else
            {
                // The spec is written only when it differs, so re-binding with the same spec
                // leaves the entry's value untouched.
                if(bindingEntry.LuxDataBindingValue != bindingSpec)
                    bindingEntry.LuxDataBindingValue = bindingSpec;
            }

            // assign event handler for automatic binding
            bindingEntry.PerformReBinding(BindingDictionary, _serviceComponents);
            // Runs after PerformReBinding, so action handlers are assigned to an entry whose
            // bindings already reflect the current spec.
            bindingEntry.PerformActionAssign(this);
        }

        public void AssignComponentsToParentForm()
        {
            CheckIfObjectIsDisposed();
            if(BindingEntries != null)
            {
                foreach(KeyValuePair<Component, ComponentBindingEntry> bindingEntry in BindingEntries)
                {
                    ComponentBindingEntry bindEntry = GetBindingEntry(bindingEntry.Key);
                    // Every key comes from BindingEntries itself, so the lookup always finds an
                    // entry.
                    bindEntry.AddComponentToParentForm();
                }
            }
        }

        /// <summary>
        /// Performs binding of components binded to 
        /// </summary>
        /// <param name="bindingName"></param>
        public void PerformDependentBinding(string bindingName, bool makeReBinding)
        {
            CheckIfObjectIsDisposed();
            foreach(string item in BindingDictionary.Keys)
            {
                // Matches names that extend bindingName but are not equal to it. Example: for
                // "Order", "Order.Total" and "OrderId" match, while "Order" itself does not.
                if(!item.Equals(bindingName) && item.StartsWith(bindingName) == true)
                {
                    if(makeReBinding)
                    {
                        MakeReBinding(item);
                    }
                    else
                    {
                        UpdateBinding(item);
                    }
                }
            }
        }

	    /// <summary>
	    /// Runs the action.
	    /// </summary>
	    /// <param name="actionName">Name of the action.</param>
	    public void RunAction(string actionName)
	    {
            CheckIfObjectIsDisposed();
            IUIAction action;
            // Unknown names and unavailable actions are ignored silently. A null model throws from
            // ActionDictionary.
            if(ActionDictionary.TryGetValue(actionName, out action) && action.IsAvailable)
                action.Execute();
        }

	    /// <summary>
	    /// Runs the command.
	    /// </summary>
	    /// <param name="commandName">Name of the action.</param>
		public void RunCommand(string commandName)
	    {
            CheckIfObjectIsDisposed();
            INotification action;
            // With no notification dictionary set, commands are skipped rather than failing.
            if(_notificationDictionary != null && _notificationDictionary.TryGetValue(commandName, out action) && action.IsAvailable)
                action.Execute();
        }

	    /// <summary>
	    /// Makes the re-binding for the specified binding.
	    /// </summary>
	    /// <param name="bindingName">Name of the binding.</param>
	    public void MakeReBinding(string bindingName)
	    {
            CheckIfObjectIsDisposed();
            // Only components whose spec text contains this name are re-bound.
            foreach(ComponentBindingEntry bindingEntry in GetComponentsByBindingName(bindingName))
            {
                bindingEntry.PerformReBinding(BindingDictionary, _serviceComponents);
            }
        }

        /// <summary>
        /// Updates the binding.
        /// </summary>
        /// <param name="bindingName">Name of the binding.</param>
        public void UpdateBinding(string bindingName)
        {
            CheckIfObjectIsDisposed();
            foreach(ComponentBindingEntry bindingEntry in GetComponentsByBindingName(bindingName))
            {
                bindingEntry.PerformUpdateBinding(BindingDictionary, bindingName);
            }
        }

        /// <summary>
        /// Returns components bound by name
        /// </summary>
        /// <param name="bindingName"></param>
        /// <returns></returns>
        private IList<ComponentBindingEntry> GetComponentsByBindingName(string bindingName)
        {
            // Results are collected into a new list, so callers iterate a snapshot rather than
            // BindingEntries itself.
            List<ComponentBindingEntry> list = new List<ComponentBindingEntry>();

            foreach(KeyValuePair<Component, ComponentBindingEntry> bindingEntry in BindingEntries)
            {
                ComponentBindingEntry bindEntry = bindingEntry.Value;
                // This is a plain substring test on the spec text. Example: "Name" matches a spec
                // holding "FirstName", as well as one holding "Name".
                if(bindEntry.LuxDataBindingValue.IndexOf(bindingName) > -1)
                    list.Add(bindEntry);
            }

            return list;
        }

	    /// <summary>
		/// Updates the model.
	    /// </summary>
	    public void UpdateModel()
	    {
            CheckIfObjectIsDisposed();
            // Each entry is re-bound with its own stored spec, so PerformWinFormDataBinding takes
            // the existing-entry path and does not add keys during this enumeration.
            foreach(KeyValuePair<Component, ComponentBindingEntry> bindingEntry in BindingEntries)
            {
                PerformWinFormDataBinding(bindingEntry.Key, bindingEntry.Value.LuxDataBindingValue);
            }
        }

	    /// <summary>
	    /// Actions the changed.
	    /// </summary>
	    /// <param name="sender">The sender.</param>
	    /// <param name="e">The <see cref="ActionChangedEventArgs"/> instance containing the event data.</param>
        public void ActionsChanged(object sender, ActionChangedEventArgs e)
	    {
            CheckIfObjectIsDisposed();
            IUIAction action = e.ChangeSource;
            // Only changes flagged as not intact update the components. DefaultActionDictionary
            // raises false for Add and Remove, and for an indexer set on a new key.
            if(!e.IsIntact)
            {
                // An action that has just been removed is no longer contained, so its state is set
                // to false even if the action still reports IsAvailable.
                bool contains = ActionDictionary.ContainsKey(action.Name);

                foreach(ComponentBindingEntry bindingEntry in GetComponentsByBindingName(action.Name))
                {
                    if(contains && action.IsAvailable)
                    {
                        bindingEntry.StateDescriptor.SetActionState(action.Name, true);
                    }
                    else
                    {
                        bindingEntry.StateDescriptor.SetActionState(action.Name, false);
                    }

                    Control control = bindingEntry.BindingComponent as Control;
                    // Enabled is taken from the descriptor after the update, not from
                    // action.IsAvailable, so the control reflects the descriptor's state as a
                    // whole.
                    if(control != null)
					    control.Enabled = bindingEntry.StateDescriptor.IsEnabled;
                }
            }
        }

	    /// <summary>
	    /// Actions the execute.
	    /// </summary>
	    /// <param name="sender">The sender.</param>
	    /// <param name="e">The <see cref="ActionEventArgs"/> instance containing the event data.</param>
        public void ActionExecute(object sender, ActionEventArgs e)
	    {
            CheckIfObjectIsDisposed();
            Component component = sender as Component;
            ComponentBindingEntry entry;

            // can call an event on component if it has assigned action 
            // and if that action is activated
		    if(component != null && BindingEntries.TryGetValue(component, out entry))  
		    {
                // A bound component runs the action only when its per-action state is on.
                // RunAction then checks IsAvailable again.
                if(entry.StateDescriptor.GetActionEvents(e.Name).State)
                    RunAction(e.Name);
		    }
            // in the case where we don't have a control for binding we
            // have other controls isuing the event
            else
            {
                // Senders that are not bound components skip the per-component state check. Only
                // action availability gates them.
                RunAction(e.Name);
            }
        }

	    /// <summary>
	    /// Bindings the changed.
	    /// </summary>
	    /// <param name="sender">The sender.</param>
	    /// <param name="e">The <see cref="BindingsChangedEventArgs"/> instance containing the event data.</param>
        public void BindingsChanged(object sender, BindingsChangedEventArgs e)
	    {
            CheckIfObjectIsDisposed();
            if(e == null)
                throw new ArgumentNullException("e");

            // DefaultBindingDictionary passes false for Add and indexer sets, and true for Remove.
            // Re-binding is triggered only for changes flagged as not intact.
            if(!e.IsIntact)
            {
                MakeReBinding(e.ChangedSource.Name);
            }
        }

	    /// <summary>
	    /// Command changed event handler
	    /// </summary>
	    /// <param name="sender">The sender.</param>
	    /// <param name="e">The <see cref="NotificationChangedEventArgs"/> instance containing the event data.</param>
		public void CommandsChanged(object sender, NotificationChangedEventArgs e)
	    {
        }

	    /// <summary>
	    /// Command execute event handler
	    /// </summary>
	    /// <param name="sender">The sender.</param>
	    /// <param name="e">The <see cref="NotificationEventArgs"/> instance containing the event data.</param>
		public void CommandExecute(object sender, NotificationEventArgs e)
	    {
		    CheckIfObjectIsDisposed();
		    if (e == null)
		    {
			    throw new ArgumentNullException("e");
		    }

		    RunCommand(e.Name);
	    }

	    /// <summary>
	    /// Models the changed.
	    /// </summary>
	    /// <param name="sender">The sender.</param>
	    /// <param name="e">The <see cref="ModelChangedEventArgs"/> instance containing the event data.</param>
        public void ModelChanged(object sender, ModelChangedEventArgs e)
	    {
            CheckIfObjectIsDisposed();
            // Every bound component is re-applied with its current spec against the new model
            // state.
            UpdateModel();
        }

	    /// <summary>
	    /// Gets the binding entry for the specified component
	    /// </summary>
	    /// <param name="component">The component.</param>
	    /// <returns></returns>
	    internal ComponentBindingEntry GetBindingEntry(Component component)
	    {
            ComponentBindingEntry result = null;

            // Returns null for components that have never been bound. A null component throws
            // ArgumentNullException from the dictionary.
            if(!BindingEntries.TryGetValue(component, out result))
            {
                return null;
            }

            return result;
        }

        #endregion

        #region IPropertyExtendersContainer Members

	    /// <summary>
	    /// Registers the property extender.
	    /// </summary>
	    /// <param name="component">The component.</param>
	    public void RegisterPropertyExtender(Component component)
	    {
            CheckIfObjectIsDisposed();
            if(component is IExtenderProvider)
            {
                // Inherited attributes count too. Only the first ProvidePropertyAttribute is used,
                // so one extender registers one property name.
                object[] attributes = component.GetType().GetCustomAttributes(typeof(ProvidePropertyAttribute), true);
                if(attributes.Length == 0)
                    return;

                ProvidePropertyAttribute pattr = (ProvidePropertyAttribute) attributes[0];
                // Registering a second extender for the same property name throws
                // ArgumentException from Dictionary.Add.
                _serviceComponents.Add(pattr.PropertyName, component);
            }
        }

	    /// <summary>
	    /// Contains Checks whether the collection of registered extender properties
	    /// contain extender property with the specified name
	    /// </summary>
	    /// <param name="propertyName">property name</param>
	    /// <returns></returns>
	    public bool Contains(string propertyName)
	    {
            CheckIfObjectIsDisposed();
            return _serviceComponents.ContainsKey(propertyName);
        }

	    /// <summary>
	    /// Gets the component.
	    /// </summary>
	    /// <param name="propertyName">Name of the property.</param>
	    /// <returns></returns>
	    public Component GetComponent(string propertyName)
	    {
	        CheckIfObjectIsDisposed();
	        Component obj;
            // Returns null for unregistered names instead of throwing.
            if(_serviceComponents.TryGetValue(propertyName, out obj))
                return obj;

	        return null;
	    }

	    #endregion

        /// <summary>
        /// Gets or sets the parent form.
        /// </summary>
        /// <value>The parent form.</value>
        public Form ParentForm
        {
            get
            {
                CheckIfObjectIsDisposed();
                return _parentForm;
            }
            set
            {
                CheckIfObjectIsDisposed();
                _parentForm = value;
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Finalizes an instance of the <see cref="DefaultBindingImplementation"/> class. 
        /// Destructor
        /// </summary>
        ~DefaultBindingImplementation()
        {
            // The finalizer path only marks the instance disposed. Binding entries are managed
            // objects and are not touched from the finalizer thread.
            Dispose(false);
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if(!_disposed)
            {
                if(disposing)
                {
                    Model = null;
                    NotificationDictionary = null;

                    foreach(KeyValuePair<Component, ComponentBindingEntry> bindingEntry in _bindingEntries)
                    {
                        // Action handlers are removed from the components before each entry is
                        // disposed, so component events can no longer reach this runtime.
                        bindingEntry.Value.RemoveActionAssign();
                        bindingEntry.Value.Dispose();
                    }

                    _bindingEntries.Clear();
                    _serviceComponents.Clear();
                }
            }

            // Set on every call, so a repeated Dispose does nothing further.
            _disposed = true;
        }

        /// <summary>
        /// Check if object is disposed if it is throw <see cref="ObjectDisposedException"/>
        /// </summary>
        protected void CheckIfObjectIsDisposed()
        {
            if(_disposed)
                throw new ObjectDisposedException(GetType().ToString());
        }

        #endregion
    }
}
