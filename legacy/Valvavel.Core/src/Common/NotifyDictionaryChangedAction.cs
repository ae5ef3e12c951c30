namespace Valvavel.Core.Common {
    /// <summary>
    /// Enthält die Ergebnisse, zu den jeweils ausgelösten Dictionary Events.
    /// </summary>
    public enum NotifyDictionaryChangedAction {
        /// <summary>
        /// Es trat keine Änderung am Dictionary auf.
        /// </summary>
        None,
        /// <summary>
        /// Ein Eintrag wurde zum Dictionary hinzugefügt.
        /// </summary>
        Add,
        /// <summary>
        /// Ein Eintrag wurde aus dem Dictionary entfernt.
        /// </summary>
        Remove,
        /// <summary>
        /// Ein Eintrag wurde im Dictionary ersetzt.
        /// </summary>
        Reset
    }
}
