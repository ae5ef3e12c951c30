namespace Valvavel.Core.Common
{
    /// <summary>
    /// Defines an enumeration for dictionary changes.
    /// </summary>
    public enum NotifyDictionaryChangedAction
    {
        /// <summary>
        /// Identifies a no operation.
        /// </summary>
        None,

        /// <summary>
        /// Identifies a dictionary object addition.
        /// </summary>
        Add,

        /// <summary>
        /// Identifies a dictionary object removal.
        /// </summary>
        Remove,

        /// <summary>
        /// Identifies a dictionary object reset.
        /// </summary>
        Reset
    }
}
