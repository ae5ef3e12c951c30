using System.Collections.Generic;

namespace Valvavel.Core.Common.Diagnostics {
    /// <summary>
    /// Interface, welches ein UI-Fenster für das Handling repräsentiert.
    /// </summary>
    public interface ILxDiagnosticUi {
        /// <summary>
        /// Zeigt das Diagnose-Fenster an.
        /// </summary>
        /// <param name="parent">Parent Form</param>
        /// <param name="model">Modal-Kennzeichen</param>
        /// <param name="additionalInformation">Zusätzliche Information</param>
        /// <param name="callback">Ruft andere Objekte nach Wunsch auf</param>
        void ShowDiagnosticUi(System.IntPtr parent, bool model, Dictionary<string, string> additionalInformation, ILxDiagnosticCallback callback);
    }
}
