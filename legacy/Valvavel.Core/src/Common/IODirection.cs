namespace Valvavel.Core.Common {
    /// <summary>
    /// IODirection zur Kennzeichnung, ob die Parameter in oder out sind.
    /// </summary>
    public enum IODirection {
        /// <summary>
        /// Es handelt sich um einen Inputparameter.
        /// </summary>
        Read,
        /// <summary>
        /// Es handelt sich um einen Outputparameter.
        /// </summary>
        Write
    }
}
