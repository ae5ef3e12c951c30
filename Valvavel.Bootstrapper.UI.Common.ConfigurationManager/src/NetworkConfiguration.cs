/*
 * Reads the networkconfig section of the bundle configuration XML into a NetworkConfiguration
 * object once, in the constructor. Each child element is optional, and an absent one leaves its
 * defaults in place: empty folder names and WriteClientConfig false. NetworkUser is never read
 * from the XML; it starts at 0 and changes only through its setter.
 */
using System;
using System.Xml;

namespace Valvavel.Bootstrapper.UI.Common.ConfigurationManager
{
    public class NetworkConfiguration
    {
        private string _netsetupPath;
        private string _networkShare;
        private string _networkShareSetup;
        private bool _writeClientConfig;
        private int _networkUser;

        public string NetSetupPath => _netsetupPath;
        public string NetworkShare => _networkShare;
        public string NetworkShareSetup => _networkShareSetup;
        public bool WriteClientConfig => _writeClientConfig;

        public int NetworkUser
        {
            get => _networkUser;
            set => _networkUser = value;
        }


        public NetworkConfiguration(XmlDocument xmlDoc)
        {
            _netsetupPath = string.Empty;
            _networkShare = string.Empty;
            _networkShareSetup = string.Empty;
            _writeClientConfig = false;

            Initialize(xmlDoc);
        }

        private void Initialize(XmlDocument xmlDoc)
        {
            // The parent element is checked first, so a document without a networkconfig section
            // keeps every default.
            if (xmlDoc.SelectSingleNode("/bundleconfiguration/networkconfig") != null)
            {
                XmlNode netsetupNode = xmlDoc.SelectSingleNode(
                    "/bundleconfiguration/networkconfig/netsetup");

                if (netsetupNode != null && netsetupNode.Attributes != null)
                {
                    _netsetupPath = netsetupNode.Attributes[
                        "foldername"].Value;
                }

                XmlNode writeClientConfigNode = xmlDoc.SelectSingleNode(
                    "/bundleconfiguration/networkconfig/writeclientconfig");

                if (writeClientConfigNode != null && writeClientConfigNode.Attributes != null)
                {
                    // The flag comes from the "required" attribute. bool.Parse accepts only "true"
                    // or "false", ignoring case, and throws on any other text.
                    _writeClientConfig = Boolean.Parse(writeClientConfigNode.Attributes["required"].Value);
                }

                XmlNode networkShareNode = xmlDoc.SelectSingleNode(
                    "/bundleconfiguration/networkconfig/networkshare");

                // Both folder names are read together; if either attribute is missing, its indexer
                // returns null and .Value throws.
                if (networkShareNode != null && networkShareNode.Attributes != null)
                {
                    _networkShare = networkShareNode.Attributes["foldername"].Value;
                    _networkShareSetup = networkShareNode.Attributes["setupfoldername"].Value;
                }
            }
        }
    }
}
