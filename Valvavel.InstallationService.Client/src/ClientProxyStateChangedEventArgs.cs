namespace Valvavel.InstallationService.Client
{
    using System.ServiceModel;

    /// <summary>
    /// Arguments for Client proxy state change event
    /// </summary>
    internal class ClientProxyStateChangedEventArgs
    {
        /// <summary>
        /// Holds the WCF communication state the proxy reached; it does not derive from EventArgs,
        /// so it cannot be used with EventHandler&lt;T&gt;.
        /// </summary>
        public CommunicationState State
        {
            get;
            set;
        }
    }
}
