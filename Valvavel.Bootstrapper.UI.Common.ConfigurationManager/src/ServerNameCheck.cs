/*
 * Checks that the machine name uses only ASCII letters, digits, hyphens and underscores. It
 * carries the scout type and message text from its configuration element for the caller to act on.
 */
using Valvavel.Bootstrapper.Engine;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Text.RegularExpressions;
using System.Xml;

namespace Valvavel.Bootstrapper.UI.Common.ConfigurationManager
{
    public class ServerNameCheck
    {
        public ScoutType ScoutType { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// Anchored at both ends, so a single disallowed character fails the whole name: SRV-01
        /// passes and SRV.01 fails.
        /// </summary>
        private readonly Regex _regularExpression = new Regex(@"^[a-zA-Z0-9\-_]*$");

        public ServerNameCheck(XmlNode node)
        {
            InstallationEngine.Log(LogLevel.Standard, "ServerNameCheck constructor called");
            if (node != null && node.Attributes != null)
            {
                // A missing type or text attribute throws here.
                ScoutType = ScoutSettings.GetScoutTypeByName(node.Attributes["type"].Value);
                Message = node.Attributes["text"].Value;
            }
        }

        public bool IsCheckOkay()
        {
            string serverName = System.Environment.MachineName;
            InstallationEngine.Log(LogLevel.Standard, "serverName is " + serverName);
            return _regularExpression.IsMatch(serverName);
        }
    }
}
