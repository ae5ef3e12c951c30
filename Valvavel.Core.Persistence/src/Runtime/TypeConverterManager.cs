using System.ComponentModel;

namespace Valvavel.Core.Persistence.Runtime
{
    /// <summary>
    /// Registers the persistence layer's type converters with the TypeDescriptor once: booleans
    /// then also convert from char, short, int and long columns (BooleanConverterEx).
    /// </summary>
    internal sealed class TypeConverterManager : ITypeConverterManager
    {
        private readonly object _locker = new object();
        private bool _initialized;

        public void Initialize()
        {
            lock (_locker)
            {
                if (!_initialized)
                {
                    TypeDescriptor.AddProvider(new BoolTypeProvider(TypeDescriptor.GetProvider(typeof(bool))), typeof(bool));
                    _initialized = true;
                }
            }
        }
    }
}
