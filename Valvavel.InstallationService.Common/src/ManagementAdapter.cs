/*
 * Queries WMI on the local machine for installed firewall products and returns each one as a
 * Firewall with its display name and product state text. The WMI namespace is chosen from the
 * Windows major version. When no namespace matches, or when any step throws, the method returns
 * whatever it had collected so far, which may be an empty collection.
 */
using System;
using System.Collections.ObjectModel;
using System.Management;
using NLog;

namespace Valvavel.InstallationService.Common
{
    /// <summary>
    /// Wrapper Methoden für WMI-Klasse System.Management
    /// </summary>
    public static class ManagementAdapter
    {
        /// <summary>
        /// All Firewalls on the Client
        /// </summary>
        /// <returns>Firewalls</returns>
        public static Collection<Firewall> DetermineFirewalls()
        {
            Collection<Firewall> firewalls = new Collection<Firewall>();

            try
            {
                OperatingSystem os = Environment.OSVersion;

                // Determine where to query the security information
                // depending on the version of Windows
                string managementScopePath = String.Empty;
                // Major version 5 selects root\SecurityCenter and 6 selects root\SecurityCenter2;
                // any other major version leaves the path empty, so the query is skipped.
                if (os.Version.Major == 5)
                {
                    // Windows XP
                    managementScopePath = @"\\localhost\root\SecurityCenter";
                }
                else if (os.Version.Major == 6)
                {
                    // Vista or Server 2008
                    managementScopePath = @"\\localhost\root\SecurityCenter2";
                }

                if (!String.IsNullOrEmpty(managementScopePath))
                {
                    // Privileges are enabled and the connection impersonates the caller, so the
                    // query runs under the calling account.
                    ConnectionOptions conOpt = new ConnectionOptions();
                    conOpt.EnablePrivileges = true;
                    conOpt.Impersonation = ImpersonationLevel.Impersonate;

                    ManagementScope oScope = new ManagementScope(managementScopePath, conOpt);
                    // Connect runs before the searcher is built on this scope; a failure here is
                    // swallowed by the catch below.
                    oScope.Connect();

                    // Creating the object query
                    ObjectQuery objectQuery = new ObjectQuery("SELECT * FROM FirewallProduct");
                    using (ManagementObjectSearcher objectSearcher = new ManagementObjectSearcher(oScope, objectQuery))
                    {
                        ManagementObjectCollection resultCollection = objectSearcher.Get();

                        if (resultCollection.Count > 0)
                        {
                            foreach (ManagementBaseObject mboFirewall in resultCollection)
                            {
                                // Both properties are read by name and converted with ToString, so
                                // productState is kept as text, not as a number.
                                firewalls.Add(new Firewall
                                                  {
                                                      DisplayName = mboFirewall["displayName"].ToString(),
                                                      ProductState = mboFirewall["productState"].ToString()
                                                  });
                            }
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }

            return firewalls;
        }
    }
}
