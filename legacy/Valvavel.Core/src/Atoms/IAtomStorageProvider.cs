using System;

namespace Valvavel.Core.Atoms {
    /// <summary>
    /// Verwaltet die Materialisierung eines Atoms auf ein bestimmtes Medium
    /// </summary>
    public interface IAtomStorageProvider : IDisposable {
        /// <summary>
        /// Gibt das Atom zurück dass über Open geladen wurde. Wird erst nach
        /// der Methode Open geladen.
        /// </summary>
        IAtom Atom { get; }

        /// <summary>
        /// Öffnet das Zielmedium. Exakte Implementierung bleibt dem Provider überlassen.
        /// </summary>
        void Open();

        /// <summary>
        /// Schließt das Zielmedium, Atom bleibt im Speicher erhalten.
        /// </summary>
        void Close();
    }
}
