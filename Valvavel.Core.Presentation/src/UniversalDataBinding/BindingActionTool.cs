using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Valvavel.Core.Presentation.UniversalDataBinding
{
    /// <summary>
    /// Hooks component events of any delegate type to a <see cref="RuntimeEventHandler"/>, which runs
    /// the named action, and unhooks them again.
    /// </summary>
    internal class BindingActionTool : IDisposable
    {
        /// <summary>
        /// The compiled delegate is kept because RemoveEventHandler only detaches the same delegate
        /// instance that was added.
        /// </summary>
        private class EventHook
        {
            public Component Component;
            public EventInfo EventInfo;
            public Delegate Handler;
            public string ActionName;
        }

        private List<EventHook> _hooks = new List<EventHook>();

        public void AddBindingAction(IBindingRuntime bindingRuntime, Component component, string eventName, string actionName)
        {
            // eventName must name a public event of the component's runtime type.
            EventInfo eventInfo = component.GetType().GetEvent(eventName);
            // bindingRuntime has to be a DefaultBindingImplementation, otherwise the cast throws
            // InvalidCastException.
            RuntimeEventHandler runtimeEventHandler = new RuntimeEventHandler(component, (DefaultBindingImplementation)bindingRuntime, actionName, eventName);

            // A handler of the event's own delegate type that hands its arguments to ActionExecuter.
            Type handlerType = eventInfo.EventHandlerType;
            // For EventHandler the result is (sender, e) =>
            // runtimeEventHandler.ActionExecuter(typeof(EventHandler), new object[] { sender, e
            // }). Value-type arguments are boxed by the Convert.
            ParameterExpression[] parameters = handlerType.GetMethod("Invoke").GetParameters()
                .Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
            Expression call = Expression.Call(
                Expression.Constant(runtimeEventHandler),
                typeof(RuntimeEventHandler).GetMethod("ActionExecuter"),
                Expression.Constant(handlerType, typeof(Type)),
                Expression.NewArrayInit(typeof(object), parameters.Select(p => (Expression)Expression.Convert(p, typeof(object)))));
            Delegate handler = Expression.Lambda(handlerType, call, parameters).Compile();

            eventInfo.AddEventHandler(component, handler);
            _hooks.Add(new EventHook { Component = component, EventInfo = eventInfo, Handler = handler, ActionName = actionName });
        }

        public void RemoveBindingAction(string actionName)
        {
            // FindAll returns a copy, so removing from _hooks inside the loop is allowed. Every
            // hook with this action name goes, on every component.
            foreach (EventHook hook in _hooks.FindAll(h => h.ActionName == actionName))
            {
                hook.EventInfo.RemoveEventHandler(hook.Component, hook.Handler);
                _hooks.Remove(hook);
            }
        }

        public void Dispose()
        {
            // A second Dispose finds the list empty and does nothing.
            foreach (EventHook hook in _hooks)
                hook.EventInfo.RemoveEventHandler(hook.Component, hook.Handler);
            _hooks.Clear();
        }
    }
}
