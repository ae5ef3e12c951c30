using System;
using System.Threading;

namespace Valvavel.Core.Common.Diagnostics
{
    /// <summary>
    /// A number that identifies one instance of T for log lines and diagnostics. The numbers of
    /// a type count up from 1 in creation order.
    /// </summary>
    public sealed class RuntimeId<T> : IRuntimeId
    {
        private static long _lastValue;
        private readonly long _value;

        public RuntimeId()
        {
            _value = Interlocked.Increment(ref _lastValue);
        }

        public Type ObjectType
        {
            get { return typeof(T); }
        }

        public long Value
        {
            get { return _value; }
        }

        public bool Equals(long other)
        {
            return _value == other;
        }

        public override string ToString()
        {
            return _value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
