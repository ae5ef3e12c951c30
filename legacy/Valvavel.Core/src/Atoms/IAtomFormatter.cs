using System.IO;

namespace Valvavel.Core.Atoms {
    /// <summary>
    /// Methode, zum Empfang eines Atoms aus/in einem Stream.
    /// </summary>
    public interface IAtomFormatter {
        /// <summary>
        /// Liest ein Atom aus einem Stream und deserialisiert dieses.
        /// </summary>
        /// <param name="inputStream">Eingabestream.</param>
        /// <returns>Deserialisiertes Atom.</returns>
        IAtom Deserialize(Stream inputStream);
        /// <summary>
        /// Materialisiert ein Atom in einen Ausgabestream.
        /// </summary>
        /// <param name="outputStream">Ausgabestream.</param>
        /// <param name="atom">Zu materialisierendes Atom.</param>
        void Serialize(Stream outputStream, IAtom atom);
    }
}
