namespace Valvavel.Core.Common.ResourceUpdate {
    /// <summary>
    /// Version Provider stellt die vor definierte Interface Klasse bereit:
    /// Jede Applikation, die ihre Anwendungsspezifische Version ermitteln möchte,
    /// stellt eine Klasse bereit
    /// </summary>
    public interface IVersionProvider {
        /// <summary>
        /// Berechnet bzw. ermittelt die Applikationsversion.
        /// </summary>
        /// <returns>Die Version</returns>
        ResourceVersion GetVersion();
    }
}
