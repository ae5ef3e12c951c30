using System;

namespace Valvavel.Core.Persistence
{
    /// <summary>
    /// A snapshot of a saveable state (such as a related entity collection) kept by the volatile
    /// transaction manager; cloning it clones the snapshot.
    /// </summary>
    public class TransactionStateHolder : ICloneable
    {
        private readonly ICloneable _value;

        public TransactionStateHolder(ICloneable value)
        {
            _value = value;
        }

        public object Value
        {
            get { return _value; }
        }

        public object Clone()
        {
            return new TransactionStateHolder((ICloneable)_value.Clone());
        }
    }
}
