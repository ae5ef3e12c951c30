namespace Valvavel.Core.Common.Diagnostics {
    /// <summary>
    /// Interface for the Runtime diagnostics.
    /// </summary>
    public interface ILxDiagnosticCallback {
        /// <summary>
        /// Returns Key value.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        object Get(string key);
    }
}
