using System.Reflection;
using System.Reflection.Emit;

namespace Valvavel.Core.Common.Dynamics {
    /// <summary>
    /// Dynamisches Modul.
    /// </summary>
    public interface IDynamicModule {
        /// <summary>
        /// Gibt den Builder zurück.
        /// </summary>
        ModuleBuilder Builder { get; }

        /// <summary>
        /// Gibt das Assemblies zurück.
        /// </summary>
        Assembly Assembly { get; }
    }
}
