using System;

namespace Valvavel.Core.Common.Diagnostics {
    /// <summary>
    /// Spezifiziert die ID über die die Runtimeobjekte identifiziert werden, und den Type des
    /// Objektes kennen
    /// </summary>
    public interface IRuntimeId : IEquatable<long> {
        /// <summary>
        /// Gibt den tatsächlichen Value der ID zurück.
        /// </summary>
        long Value { get; }
        /// <summary>
        /// Gibt den Type des Objektes zurück, dem die ID zugeordnet wird.
        /// </summary>
        Type ObjectType { get; }
    }
}
