namespace Valvavel.InstallationService.Common
{
    /// <summary>
    /// A firewall product as the security center reports it (see ManagementAdapter).
    /// </summary>
    public class Firewall
    {
        public string DisplayName { get; set; }

        public string ProductState { get; set; }
    }
}
