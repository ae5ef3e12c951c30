using System.ComponentModel;

namespace Valvavel.Core.Presentation.UniversalDataBinding
{
	/// <summary>
	/// Reflects registration of UI data binding event handler
	/// </summary>
	internal class RuntimeEventHandler
	{
        Component _component;
        DefaultBindingImplementation _bindingRuntime;
        string _eventName;
        string _actionName;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="component">Component which will execute action</param>
        /// <param name="bindingRuntime"><see cref="IBindingRuntime" /> that will process the action</param>
        /// <param name="actionName">Name of action to be executed on specified event</param>
        /// <param name="eventName">Name of event that will trigger the action</param>
        public RuntimeEventHandler(Component component, DefaultBindingImplementation bindingRuntime, string actionName, string eventName)
        {
            _component = component;
            _bindingRuntime = bindingRuntime;
            _actionName = actionName;
            _eventName = eventName;

        }

        /// <summary>
        /// Method to process the action execution
        /// </summary>
        /// <param name="EventType">Type of event</param>
        /// <param name="args">Parameters of event</param>
        public void ActionExecuter(System.Type EventType, object[] args)
        {
            // Looks up the entry at event time, so a component unbound after this handler was
            // created does nothing.
            ComponentActionState actionState = null;
            if (_bindingRuntime.GetBindingEntry(_component) != null)
            {
                actionState = _bindingRuntime.GetBindingEntry(_component).StateDescriptor;
            }
            if (actionState != null)
            {
                ActionEvents actionEvents = actionState.GetActionEvents(_actionName);
                // The action runs only for events registered for this action on the component.
                // ActionExecute then applies the per-action state and availability checks.
                if (actionEvents != null && actionEvents.ContainsEvent(_eventName))
                {
                    _bindingRuntime.ActionExecute(_component, new ActionEventArgs(_actionName));
                }
            }
        }
	}
}
