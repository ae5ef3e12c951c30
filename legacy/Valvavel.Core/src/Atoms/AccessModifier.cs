namespace Valvavel.Core.Atoms {
    /// <summary>
    /// Zugriffsart für Atome
    /// </summary>
    public enum AccessModifier {
        /// <summary>
        /// Nur Lesend
        /// </summary>
        ReadOnly,
        /// <summary>
        /// Lesend/schreibend
        /// </summary>
        ReadWritable
    }
}
