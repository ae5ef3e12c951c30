using System.Collections.Generic;

namespace Valvavel.Core.Presentation.UniversalDataBinding
{
    /// <summary>
    /// Per component: which events run which action, and whether each action is on.
    /// A state set for an action is kept across re-assigning the action events.
    /// </summary>
    internal class ComponentActionState
    {
        private Dictionary<string, ActionEvents> _actionEvents = new Dictionary<string, ActionEvents>();
        private Dictionary<string, bool> _actionStates = new Dictionary<string, bool>();

        /// <summary>
        /// The component is enabled unless one of the actions it runs is off.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                foreach (ActionEvents actionEvents in _actionEvents.Values)
                {
                    if (!actionEvents.State)
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Returns null for an action no event of the component runs.
        /// </summary>
        public ActionEvents GetActionEvents(string actionName)
        {
            ActionEvents actionEvents;
            _actionEvents.TryGetValue(actionName, out actionEvents);
            return actionEvents;
        }

        public void SetActionEvents(ActionEvents actionEvents)
        {
            bool state;
            if (_actionStates.TryGetValue(actionEvents.ActionName, out state))
                actionEvents.State = state;
            _actionEvents[actionEvents.ActionName] = actionEvents;
        }

        public void SetActionState(string actionName, bool state)
        {
            _actionStates[actionName] = state;
            ActionEvents actionEvents = GetActionEvents(actionName);
            if (actionEvents != null)
                actionEvents.State = state;
        }

        /// <summary>
        /// Unhooks the component events from their actions and forgets them.
        /// </summary>
        public void ClearActionEvents()
        {
            foreach (ActionEvents actionEvents in _actionEvents.Values)
            {
                if (actionEvents.BindingActionTool != null)
                    actionEvents.BindingActionTool.RemoveBindingAction(actionEvents.ActionName);
            }
            _actionEvents.Clear();
        }

        public void Clear()
        {
            ClearActionEvents();
            _actionStates.Clear();
        }
    }

    /// <summary>
    /// The events of one component that run one action.
    /// </summary>
    internal class ActionEvents
    {
        private string _actionName;
        private List<string> _events = new List<string>();
        private bool _state = true;
        private BindingActionTool _bindingActionTool;

        public ActionEvents(string actionName)
        {
            _actionName = actionName;
        }

        public string ActionName
        {
            get { return _actionName; }
        }

        /// <summary>
        /// Whether the action may run from this component.
        /// </summary>
        public bool State
        {
            get { return _state; }
            set { _state = value; }
        }

        /// <summary>
        /// The tool that hooked the events, used to unhook them.
        /// </summary>
        public BindingActionTool BindingActionTool
        {
            get { return _bindingActionTool; }
            set { _bindingActionTool = value; }
        }

        public bool ContainsEvent(string eventName)
        {
            return _events.Contains(eventName);
        }

        public void AddEvent(string eventName)
        {
            _events.Add(eventName);
        }
    }
}
