namespace Valvavel.Core.Common
{
    /// <summary>
    /// Defines enumeration for inheritance directions.
    /// </summary>
    /// <example>
    /// In communication channels can be top-down protocol stacks defined. A protocol stack which defines
    /// in top-down manner defines the parameter passing from lower to higher layers ongoing.
    /// A protocol stack is defined wrongly, when a top-down referenced event pathway is bypassed in a low level
    /// layer.
    /// </example>
    public enum InheritanceType
    {
        /// <summary>
        /// Identifies a default behaviour. Should not be used in general and will be mapped to <see cref="Valvavel.Core.Common.InheritanceType.LiveWhereRegistered"/> type.
        /// </summary>
        Default,

        /// <summary>
        /// Defines a pass through communication between the communicating components which
        /// are, in this case, registered at the common reference in top-down manner.
        /// </summary>
        LiveWhereRegistered,

        /// <summary>
        /// Defines an receiving communication between the communicating components which
        /// are, in this case, registered at the common reference in bottom-up manner.
        /// </summary>
        LiveWhereRequested,

        /// <summary>
        /// The wrapping kernel does not inherit the registrations of its parent.
        /// </summary>
        DoNotInheritAllRegistrations,

        /// <summary>
        /// No inheritance type given; the same as <see cref="Valvavel.Core.Common.InheritanceType.Default"/>.
        /// </summary>
        None = Default
    }
}
