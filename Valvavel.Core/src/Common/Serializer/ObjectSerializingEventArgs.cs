/*
 * Carries the serialization context to handlers of an event raised before an object is serialized,
 * together with a settable Cancel flag.
 */
using System;

namespace Valvavel.Core.Common.Serializer
{
    public class ObjectSerializingEventArgs : EventArgs
    {
        private readonly ISerializationContext _context;
        private bool _cancel;

        public ISerializationContext Context => _context;

        /// <summary>
        /// The flag starts false and is writable, so any handler can set it for the raiser to read
        /// after the event.
        /// </summary>
        public bool Cancel { get { return _cancel; } set { _cancel = value; } }

        public ObjectSerializingEventArgs(ISerializationContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }
            _context = context;
        }
    }
}
