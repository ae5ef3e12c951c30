/*
 * Reads server connection details from clientconfig.xml in a given setup folder and reports
 * through InitializedSuccessfully whether they are usable. The constructor joins the folder and
 * file name, LoadSourceFile returns an empty document if the file is missing, and Initialize
 * copies the servername, networkshare and datadir attributes of /clientconfig/serverinfo.
 */
using System;
using System.IO;
using System.Xml;

// ReSharper disable once CheckNamespace
namespace Valvavel.Bootstrapper.UI.Common.ConfigurationManager
{
    public class ClientConfiguration
    {
        private const string _configFileName = "clientconfig.xml";

        private string _serverName;
        private string _networkshare;
        private string _dataDir;

        /// <summary>
        /// Becomes true only when all three values were read and none is null or empty; a missing
        /// file or serverinfo node leaves it false.
        /// </summary>
        private bool _initializedSuccessfully = false;

        public string ServerName
        {
            get { return _serverName; }
        }

        public string NetworkShare
        {
            get { return _networkshare; }
        }

        public string DataDir
        {
            get { return _dataDir; }
        }

        public bool InitializedSuccessfully
        {
            get { return _initializedSuccessfully; }
        }

        public ClientConfiguration(string setupPath)
        {
            string file = Path.Combine(setupPath, _configFileName);
            Initialize(file);
        }

        private void Initialize(string file)
        {
            XmlDocument doc = LoadSourceFile(file);
            XmlNode node = doc.SelectSingleNode("/clientconfig/serverinfo");
            if (node != null && node.Attributes != null)
            {
                // A missing attribute makes the .Value access throw a NullReferenceException,
                // which the catch below handles. Values read before that point stay set:
                // servername present but networkshare absent leaves ServerName filled and
                // InitializedSuccessfully false.
                try
                {
                    _serverName = node.Attributes["servername"].Value;
                    _networkshare = node.Attributes["networkshare"].Value;
                    _dataDir = node.Attributes["datadir"].Value;

                    if (!String.IsNullOrEmpty(_dataDir) && !String.IsNullOrEmpty(_serverName) && !String.IsNullOrEmpty(_networkshare))
                    {
                        _initializedSuccessfully = true;
                    } 
                }
                catch (Exception)
                {
                    _initializedSuccessfully = false;
                }
            }
        }

        /// <summary>
        /// The StreamReader is disposed once loading ends; a malformed file throws XmlException out
        /// of the constructor, because loading runs before the try in Initialize.
        /// </summary>
        private static XmlDocument LoadSourceFile(string stringResourceFileName)
        {
            XmlDocument result = new XmlDocument();
            if (File.Exists(stringResourceFileName))
            {
                using (StreamReader streamReader = new StreamReader(stringResourceFileName))
                {
                    result.Load(streamReader);
                }
            }

            return result;
        }
    }
}
