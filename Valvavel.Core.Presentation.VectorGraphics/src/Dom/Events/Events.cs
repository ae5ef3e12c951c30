using System;
using System.Collections.Generic;
using System.Xml;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Views;

namespace Valvavel.Core.Presentation.VectorGraphics.Dom.Events
{
    public delegate void EventListener(IEvent e);

    public enum EventPhase { None = 0, CapturingPhase = 1, AtTarget = 2, BubblingPhase = 3 }

    public interface IEvent
    {
        string Type { get; }
        IEventTarget Target { get; }
        IEventTarget CurrentTarget { get; }
        EventPhase EventPhase { get; }
        bool Bubbles { get; }
        bool Cancelable { get; }
        void StopPropagation();
        void PreventDefault();
    }

    public interface IEventTarget
    {
        void AddEventListener(string type, EventListener listener, bool useCapture);
        void RemoveEventListener(string type, EventListener listener, bool useCapture);
        bool DispatchEvent(IEvent evt);
    }

    /// <summary>The type of an event: its name (as addEventListener takes it).</summary>
    public struct EventType
    {
        public static readonly EventType Click = new EventType("click");
        public static readonly EventType MouseDown = new EventType("mousedown");
        public static readonly EventType MouseUp = new EventType("mouseup");
        public static readonly EventType MouseOver = new EventType("mouseover");
        public static readonly EventType MouseMove = new EventType("mousemove");
        public static readonly EventType MouseOut = new EventType("mouseout");

        private readonly string _name;

        public EventType(string name)
        {
            _name = name;
        }

        public string Name
        {
            get { return _name; }
        }
    }

    /// <summary>
    /// DispatchEvent sets the target, current target, phase and the stop and cancel flags.
    /// </summary>
    public class Event : IEvent
    {
        private readonly string _type;
        private readonly bool _bubbles;
        private readonly bool _cancelable;
        internal IEventTarget _target;
        internal IEventTarget _currentTarget;
        internal EventPhase _eventPhase;
        internal bool _stopped;
        internal bool _canceled;

        public Event(string eventType, bool bubbles, bool cancelable)
        {
            _type = eventType;
            _bubbles = bubbles;
            _cancelable = cancelable;
        }

        public string Type { get { return _type; } }
        public IEventTarget Target { get { return _target; } }
        public IEventTarget CurrentTarget { get { return _currentTarget; } }
        public EventPhase EventPhase { get { return _eventPhase; } }
        public bool Bubbles { get { return _bubbles; } }
        public bool Cancelable { get { return _cancelable; } }
        public bool DefaultPrevented { get { return _canceled; } }

        public void StopPropagation()
        {
            _stopped = true;
        }

        public void PreventDefault()
        {
            // On a non-cancelable event this is ignored, so DispatchEvent still returns true.
            if (_cancelable)
            {
                _canceled = true;
            }
        }
    }

    public interface IUiEvent : IEvent
    {
        IAbstractView View { get; }
        long Detail { get; }
    }

    public interface IMouseEvent : IUiEvent
    {
        long ScreenX { get; }
        long ScreenY { get; }
        long ClientX { get; }
        long ClientY { get; }
        bool CtrlKey { get; }
        bool ShiftKey { get; }
        bool AltKey { get; }
        bool MetaKey { get; }
        ushort Button { get; }
        IEventTarget RelatedTarget { get; }
    }

    public class MouseEvent : Event, IMouseEvent
    {
        private readonly IAbstractView _view;
        private readonly long _detail, _screenX, _screenY, _clientX, _clientY;
        private readonly bool _ctrlKey, _shiftKey, _altKey, _metaKey, _altGraphKey;
        private readonly ushort _button;
        private readonly IEventTarget _relatedTarget;

        public MouseEvent(EventType eventType, bool bubbles, bool cancelable, IAbstractView view, long detail,
            long screenX, long screenY, long clientX, long clientY, bool ctrlKey, bool shiftKey, bool altKey,
            bool metaKey, ushort button, IEventTarget relatedTarget, bool altGraphKey)
            : base(eventType.Name, bubbles, cancelable)
        {
            _view = view;
            _detail = detail;
            _screenX = screenX;
            _screenY = screenY;
            _clientX = clientX;
            _clientY = clientY;
            _ctrlKey = ctrlKey;
            _shiftKey = shiftKey;
            _altKey = altKey;
            _metaKey = metaKey;
            _button = button;
            _relatedTarget = relatedTarget;
            _altGraphKey = altGraphKey;
        }

        public IAbstractView View { get { return _view; } }
        public long Detail { get { return _detail; } }
        public long ScreenX { get { return _screenX; } }
        public long ScreenY { get { return _screenY; } }
        public long ClientX { get { return _clientX; } }
        public long ClientY { get { return _clientY; } }
        public bool CtrlKey { get { return _ctrlKey; } }
        public bool ShiftKey { get { return _shiftKey; } }
        public bool AltKey { get { return _altKey; } }
        public bool MetaKey { get { return _metaKey; } }
        public bool AltGraphKey { get { return _altGraphKey; } }
        public ushort Button { get { return _button; } }
        public IEventTarget RelatedTarget { get { return _relatedTarget; } }
    }

    /// <summary>
    /// The listeners of one event target, and the DOM dispatch: capture down from the root,
    /// the target itself, then bubbling up through the parent nodes.
    /// </summary>
    public class EventTarget
    {
        private struct Registration
        {
            public string Type;
            public EventListener Listener;
            public bool UseCapture;
        }

        private readonly IEventTarget _owner;
        private readonly List<Registration> _listeners = new List<Registration>();

        public EventTarget(IEventTarget owner)
        {
            _owner = owner;
        }

        public void AddEventListener(string type, EventListener listener, bool useCapture)
        {
            // A listener already registered for the same type and phase is not added again. The
            // same listener for capture and for bubbling counts as two registrations.
            foreach (Registration r in _listeners)
            {
                if (r.Type == type && r.Listener == listener && r.UseCapture == useCapture)
                {
                    return;
                }
            }
            _listeners.Add(new Registration { Type = type, Listener = listener, UseCapture = useCapture });
        }

        public void RemoveEventListener(string type, EventListener listener, bool useCapture)
        {
            // This removes every equal registration. Removing one that was never added does
            // nothing.
            _listeners.RemoveAll(r => r.Type == type && r.Listener == listener && r.UseCapture == useCapture);
        }

        public bool DispatchEvent(IEvent evt)
        {
            // Dispatch writes Event's internal fields, so other IEvent implementations are
            // refused.
            Event e = evt as Event;
            if (e == null)
            {
                throw new ArgumentException("Only events made by this DOM can be dispatched.", "evt");
            }
            e._target = _owner;
            // The stop flag is cleared for this dispatch. A cancel already recorded on the event
            // is kept.
            e._stopped = false;
            // The path runs from the parent up to the root. Parents that are not IEventTarget are
            // left out without ending the walk.
            List<IEventTarget> path = new List<IEventTarget>();
            // A target that is not an XmlNode has an empty path, so only its own listeners fire.
            XmlNode node = _owner as XmlNode;
            for (XmlNode parent = node == null ? null : node.ParentNode; parent != null; parent = parent.ParentNode)
            {
                if (parent is IEventTarget)
                {
                    path.Add((IEventTarget)parent);
                }
            }
            e._eventPhase = EventPhase.CapturingPhase;
            // Capture runs from the root down and ends once a listener stops propagation.
            for (int i = path.Count - 1; i >= 0 && !e._stopped; i--)
            {
                Listeners(path[i]).Fire(e, true);
            }
            if (!e._stopped)
            {
                e._eventPhase = EventPhase.AtTarget;
                // At the target, capture listeners fire first, then the others. Stopping
                // propagation here does not skip the non-capture listeners on the target.
                Fire(e, true);
                Fire(e, false);
            }
            // The loop condition ends bubbling when propagation was stopped earlier, including in
            // the capture phase.
            if (e.Bubbles)
            {
                e._eventPhase = EventPhase.BubblingPhase;
                for (int i = 0; i < path.Count && !e._stopped; i++)
                {
                    Listeners(path[i]).Fire(e, false);
                }
            }
            // This is true unless a listener called PreventDefault on a cancelable event.
            return !e._canceled;
        }

        private static EventTarget Listeners(IEventTarget target)
        {
            IEventTargetSupport support = target as IEventTargetSupport;
            // An ancestor without IEventTargetSupport gets a new, empty EventTarget, so nothing
            // fires on it.
            return support != null ? support.EventTarget : new EventTarget(target);
        }

        private void Fire(Event e, bool capture)
        {
            e._currentTarget = _owner;
            // The loop runs over a copy, so listeners may add or remove registrations while
            // firing. Such changes apply from the next Fire.
            foreach (Registration r in _listeners.ToArray())
            {
                if (r.Type == e.Type && r.UseCapture == capture)
                {
                    // A listener that throws ends the dispatch, and the exception reaches the
                    // caller of DispatchEvent.
                    r.Listener(e);
                }
            }
        }
    }

    /// <summary>A target that keeps its listeners in an EventTarget.</summary>
    public interface IEventTargetSupport : IEventTarget
    {
        EventTarget EventTarget { get; }
    }
}
