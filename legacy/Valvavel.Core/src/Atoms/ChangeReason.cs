namespace Valvavel.Core.Atoms {
    /// <summary>
    /// Enthält alle Gründe, die für eine Änderung an einem Atom herangezogen werden können.
    /// </summary>
    public enum ChangeReason {
        /// <summary>
        /// Unbekannte, keine Default-Wert
        /// </summary>
        None,
        /// <summary>
        /// Einem Atom wurde ein Kind-Atom hinzugefügt
        /// </summary>
        AddChild,
        /// <summary>
        /// Von einem Atom wurde ein Kind-Atom entfernt
        /// </summary>
        RemoveChild,
        /// <summary>
        /// Der Wert im Atom hat sich geändert
        /// </summary>
        ChangeValue
    }
}
