/*
 * Resolves and caches the directory that holds the XML configuration files, and names the fixed
 * subdirectories beneath it. XmlPath reads the ConfigurationPath setting once and turns a missing
 * or relative value into an absolute path beside the executable's configuration file. It keeps the
 * result in a static field for later calls, and the subdirectory properties return constant folder
 * names.
 */
using Valvavel.Core.Persistence.Properties;
using System.Configuration;
using System.Globalization;
using System.IO;

namespace Valvavel.Core.Persistence.Runtime
{
    internal static class AppConfigEnvironment
    {
        #region Constants

        /// <summary>
        /// Used when the setting is null or empty, so the files are looked for in the folder of the
        /// executable's configuration file.
        /// </summary>
        private const string _defaultConfigXmlPath = @".\";

        #endregion

        #region Fields

        /// <summary>
        /// Null until XmlPath resolves successfully, then shared by every caller for the life of
        /// the process.
        /// </summary>
        private static string _configXmlPath;

        #endregion

        #region Properties

        public static string XmlPath
        {
            get
            {
                if (_configXmlPath == null)
                {
                    _configXmlPath = Settings.Default.ConfigurationPath;
                    if ((_configXmlPath == null) || !Path.IsPathRooted(_configXmlPath))
                    {
                        if (string.IsNullOrEmpty(_configXmlPath))
                        {
                            _configXmlPath = _defaultConfigXmlPath;
                        }

                        if (!Path.IsPathRooted(_configXmlPath))
                        {
                            // Relative paths are anchored to the folder of the executable's
                            // configuration file, not to the current working directory; for
                            // example, a setting of Config resolves to a Config folder beside that
                            // file.
                            _configXmlPath = Path.Combine(
                                Path.GetDirectoryName(
                                    ConfigurationManager
                                        .OpenExeConfiguration(ConfigurationUserLevel.None)
                                        .FilePath),
                                _configXmlPath);
                        }

                        if (!Directory.Exists(_configXmlPath))
                        {
                            string fullPath = Path.GetFullPath(_configXmlPath);
                            // Clearing the cache before throwing makes the next access read the
                            // setting and check the folder again. A rooted setting never enters
                            // this branch, so its existence is not checked here.
                            _configXmlPath = null;
                            throw new InvalidXmlConfigurationPathException(
                                string.Format(
                                    CultureInfo.InvariantCulture,
                                    "Could not find path for xml files: {0}",
                                    fullPath));
                        }
                    }
                }

                return _configXmlPath;
            }
        }

        public static string XmlEntityContextSubdirectory
        {
            get
            {
                return "EntityContext";
            }
        }

        public static string XmlEntitiesSubdirectory
        {
            get
            {
                return "Entities";
            }
        }

        public static string XmlQueryEntitiesSubdirectory
        {
            get
            {
                return "QueryEntities";
            }
        }

        public static string XmlActionsSubdirectory
        {
            get
            {
                return "Actions";
            }
        }

        #endregion
    }
}
