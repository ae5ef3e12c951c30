/*
 * Carries the serialization context to handlers of an event raised after an object has been
 * serialized. The constructor rejects a null context.
 */
using System;

namespace Valvavel.Core.Common.Serializer
{
    public class ObjectSerializedEventArgs : EventArgs
    {
        private readonly ISerializationContext _context;

        public ISerializationContext Context => _context;

        public ObjectSerializedEventArgs(ISerializationContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }
            _context = context;
        }
    }
}
