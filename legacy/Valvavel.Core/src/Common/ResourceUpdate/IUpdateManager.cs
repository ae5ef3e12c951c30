using System;

namespace Valvavel.Core.Common.ResourceUpdate {
    /// <summary>
    /// Update-Manager stellt die Schnittstelle als Service einer Applikation bereit.
    /// Dieser Update-Manager verwaltet die Versionierung und den Update einer Ressource.
    /// </summary>
    public interface IUpdateManager {
        /// <summary>
        /// Ermittelt die aktuelle Version und prüft, ob diese mit der Aktuellen Version
        /// einer anderen Ressource kompatibel ist. Existiert kein Update Prozedur (z.B. Skript)
        /// das den gewünschten Update ausführen kann, so wird eine ResourceUpdateException
        /// ausgelöst.
        /// </summary>
        /// <param name="scriptProvider">Update Prozedur Provider, der die  die Update-Prozeduren zur
        ///     Verfügung stellt.</param>
        /// <param name="currentVersion">Die aktuelle Version der Applikation.</param>
        /// <param name="targetVersion">Die Version, auf die geupdatet werden soll.</param>
        /// <param name="compatibilitySetting">Setting, welche Kompatibilitäten bei der Zielesion hergestellt 
        /// werden sollen.</param>
        void EnsureVersion(IUpdateProcedureProvider scriptProvider, ResourceVersion currentVersion, ResourceVersion targetVersion, UpdateCompatibilitySetting compatibilitySetting);

        /// <summary>
        /// Ermittelt die aktuelle Version und prüft, ob diese mit der Aktuellen Version
        /// einer anderen Ressource kompatibel ist. Existiert kein Update Prozedur (z.B. Skript)
        /// das den gewünschten Update ausführen kann, so wird eine ResourceUpdateException
        /// ausgelöst.
        /// </summary>
        /// <param name="scriptProvider">Update Prozedur Provider, der die  die Update-Prozeduren zur
        ///     Verfügung stellt.</param>
        /// <param name="currentVersion">Die aktuelle Version der Applikation.</param>
        /// <param name="targetVersion">Die Version, auf die geupdatet werden soll.</param>
        /// <param name="compatibilitySetting">Setting, welche Kompatibilitäten bei der Zielesion hergestellt 
        /// werden sollen.</param>
        /// <param name="progressHandler">EventHandler, der, bei jedem neuen Scriptabarbeitung, eingeleitet wird.</param>
        void EnsureVersion(IUpdateProcedureProvider scriptProvider, ResourceVersion currentVersion, ResourceVersion targetVersion, UpdateCompatibilitySetting compatibilitySetting, EventHandler<UpdateProgressEventArgs> progressHandler);
    }
}
