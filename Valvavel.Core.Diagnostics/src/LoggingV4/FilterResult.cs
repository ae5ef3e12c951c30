namespace VALVAVEL.Core.Diagnostics.LoggingV4
{
    /// <summary>
    /// Neutral is 0 and is the default value. Reordering members changes their numeric values.
    /// </summary>
    public enum FilterResult
    {
        /// <summary>
        ///  Filter result is indeterminate and should not affect the final outcome of the filtering process to which it applies.
        /// </summary>
        Neutral,

        /// <summary>
        /// Filter result indicates log processing should continue normally.
        /// </summary>
        Log,
        
        /// <summary>
        /// Filter result indicates log processing should be interrupted immediately.
        /// </summary>
        Ignore,
        
        /// <summary>
        /// Filter result is identical to <see cref="Log"/>, but does not process any further filters within same rule.
        /// </summary>
        LogFinal,
        
        /// <summary>
        /// Filter result is identical to <see cref="Ignore"/>, but does not process any further filters within same rule.
        /// </summary>
        IgnoreFinal
    }
}
