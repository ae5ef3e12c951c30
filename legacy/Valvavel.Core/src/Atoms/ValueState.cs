namespace Valvavel.Core.Atoms {
    /// <summary>
    /// Beschreibt verschiedene Stati, ob ein Atomwert vorhanden ist. Z.B. beim einlesen einer Datei
    /// wo der Wert noch nicht  gesetzt wurde, allerdings das vorhandensein des Atoms schon bekannt ist.
    /// </summary>
    public enum ValueState {
        /// <summary>
        /// Dieser Kennzeichner dient nur zur Initialisierung.
        /// </summary>
        None,
        /// <summary>
        /// Der Kennzeichner kennzeichnet ein gesetzten Atomwert.
        /// </summary>
        Set,
        /// <summary>
        /// Der Kennzeichner kennzeichnet einen nicht gesetzten Atomwert.
        /// </summary>
        NotSet
    }
}
