using Valvavel.Core.Presentation.VectorGraphics.Dom.Events;

namespace Valvavel.Core.Presentation.VectorGraphics.Scripting
{
    /// <summary>An event as its script listeners see it.</summary>
    public class ScriptableEvent : ScriptableObject, IScriptableEvent
    {
        /// <summary>
        /// The wrapped object must implement IEvent, and every member casts it again on access.
        /// </summary>
        public ScriptableEvent(object baseObject)
            : base(baseObject)
        {
        }

        public string type
        {
            get { return ((IEvent)baseObject).Type; }
        }

        public IScriptableObject target
        {
            // Targets come back through CreateWrapper, so scripts get wrapper objects rather than
            // raw DOM nodes.
            get { return CreateWrapper(((IEvent)baseObject).Target); }
        }

        public IScriptableObject currentTarget
        {
            get { return CreateWrapper(((IEvent)baseObject).CurrentTarget); }
        }

        public ushort eventPhase
        {
            // The phase is narrowed to ushort for scripts.
            get { return (ushort)((IEvent)baseObject).EventPhase; }
        }

        public bool bubbles
        {
            get { return ((IEvent)baseObject).Bubbles; }
        }

        public bool cancelable
        {
            get { return ((IEvent)baseObject).Cancelable; }
        }

        /// <summary>
        /// Both calls go straight to the wrapped event.
        /// </summary>
        public void stopPropagation()
        {
            ((IEvent)baseObject).StopPropagation();
        }

        public void preventDefault()
        {
            ((IEvent)baseObject).PreventDefault();
        }
    }

    public class ScriptableMouseEvent : ScriptableEvent, IScriptableMouseEvent
    {
        /// <summary>
        /// The wrapped object must implement IMouseEvent for the members below.
        /// </summary>
        public ScriptableMouseEvent(object baseObject)
            : base(baseObject)
        {
        }

        /// <summary>
        /// Coordinates and modifier flags are read from the wrapped event on each access and never
        /// cached.
        /// </summary>
        public long screenX { get { return ((IMouseEvent)baseObject).ScreenX; } }
        public long screenY { get { return ((IMouseEvent)baseObject).ScreenY; } }
        public long clientX { get { return ((IMouseEvent)baseObject).ClientX; } }
        public long clientY { get { return ((IMouseEvent)baseObject).ClientY; } }
        public bool ctrlKey { get { return ((IMouseEvent)baseObject).CtrlKey; } }
        public bool shiftKey { get { return ((IMouseEvent)baseObject).ShiftKey; } }
        public bool altKey { get { return ((IMouseEvent)baseObject).AltKey; } }
        public bool metaKey { get { return ((IMouseEvent)baseObject).MetaKey; } }
        public ushort button { get { return ((IMouseEvent)baseObject).Button; } }

        public IScriptableObject relatedTarget
        {
            get { return CreateWrapper(((IMouseEvent)baseObject).RelatedTarget); }
        }
    }
}
