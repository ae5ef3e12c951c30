using System;

namespace Valvavel.InstallationService.Common
{
    /// <summary>
    /// Minimal identity of an offered update; copying an update removes its entry from the
    /// potential list.
    /// </summary>
    public interface IPotentialUpdate
    {
        /// <summary>
        /// Gets the update id.
        /// </summary>
        Guid UpdateId { get; }

        /// <summary>
        /// The setup code (guid) of these update.
        /// </summary>
        Guid SetupCode { get; }

        /// <summary>
        /// The update name
        /// </summary>
        string UpdateName { get; }

        /// <summary>
        /// product id. 
        /// </summary>
        string ProductId { get; }
    }
}
