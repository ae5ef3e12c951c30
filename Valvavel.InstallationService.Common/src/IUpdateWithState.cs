namespace Valvavel.InstallationService.Common
{
    /// <summary>
    /// extends the update with its state for deserialization
    /// </summary>
    public interface IUpdateWithState
    {
        /// <summary>
        /// Gets the state.
        /// </summary>
        UpdateState State
        {
            // Implemented by UpdateWithState; the setter is not part of this view.
            get;
        }
    }
}
