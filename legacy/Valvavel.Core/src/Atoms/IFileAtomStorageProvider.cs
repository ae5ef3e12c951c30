using System.IO;

namespace Valvavel.Core.Atoms {
    /// <summary>
    /// Dateiprovider für Atome
    /// </summary>
    public interface IFileAtomStorageProvider : IAtomStorageProvider {
        /// <summary>
        /// Dateiname zur Bestimmung der Zieldatei
        /// </summary>
        string FileName { get; }

        /// <summary>
        /// Öffnet eine Datei zum Schreiben
        /// </summary>
        /// <param name="fileName">Pfad</param>
        void Open(string fileName);

        /// <summary>
        /// Öffnet eine Datei
        /// </summary>
        /// <param name="fileName">Pfad</param>
        /// <param name="fileMode">Öffnungsmodus</param>
        void Open(string fileName, FileMode fileMode);
    }
}
