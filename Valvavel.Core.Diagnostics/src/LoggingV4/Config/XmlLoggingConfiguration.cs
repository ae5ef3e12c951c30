/*
 * Builds an NLog XML configuration from a file or an XmlElement whose root element may be named
 * logging. The text is rewritten to use nlog tags and parsed by an XmlTextReader with DTD
 * processing prohibited. The result is kept in _xmlConfig and also installed as the base class's
 * wrapped configuration. Reload reads the original file again and switches to the new instance
 * only when NLog reports that initialization succeeded.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using NlogConfig = NLog.Config;

namespace VALVAVEL.Core.Diagnostics.LoggingV4.Config
{
    public class XmlLoggingConfiguration : LoggingConfiguration
    {
        private NlogConfig.XmlLoggingConfiguration _xmlConfig;

        public bool AutoReload
        {
            get { return _xmlConfig.AutoReload; }
            set { _xmlConfig.AutoReload = value; }
        }

        /// <summary>
        /// Only _xmlConfig is set here; the base keeps the empty configuration from its default
        /// constructor and no file name is recorded.
        /// </summary>
        public XmlLoggingConfiguration(NlogConfig.XmlLoggingConfiguration config)
        {
            _xmlConfig = config;
        }
        private readonly string _originalFileName;

        public XmlLoggingConfiguration(string fileName): this(fileName, false)
        {

        }

        public XmlLoggingConfiguration(string fileName, bool ignoreErrors)
        {
            // The replacement is plain text, so every occurrence changes: "<logging
            // autoReload=\"true\">" becomes "<nlog autoReload=\"true\">". A missing file makes
            // File.ReadAllText throw.
            string configText = File.ReadAllText(fileName).Replace("<logging", "<nlog").Replace("</logging", "</nlog");
            XmlReader xmlreader = new XmlTextReader(new MemoryStream(Encoding.UTF8.GetBytes(configText)))
                 { DtdProcessing = DtdProcessing.Prohibit };
            _xmlConfig = new NlogConfig.XmlLoggingConfiguration(xmlreader, fileName, ignoreErrors);
            // Assigning the base property makes the inherited members such as AddTarget and
            // LoggingRules act on the parsed configuration.
            NLogConfig = _xmlConfig;
            _originalFileName = fileName;
        }

        public XmlLoggingConfiguration(XmlElement configElement, string fileName)
            : this(configElement, fileName, false)
        {

        }

        public XmlLoggingConfiguration(XmlElement configElement, string fileName, bool ignoreErrors)
        {
            string configText = configElement.OuterXml.Replace("<logging", "<nlog").Replace("</logging", "</nlog");
            XmlReader xmlreader = new XmlTextReader(new MemoryStream(Encoding.UTF8.GetBytes(configText)))
                { DtdProcessing = DtdProcessing.Prohibit};
            _xmlConfig = new NlogConfig.XmlLoggingConfiguration(xmlreader, fileName, ignoreErrors);
            _originalFileName = fileName;
            NLogConfig = _xmlConfig;
        }

        public override System.Collections.Generic.IEnumerable<string> FileNamesToWatch
        {
            // Returns a one-element array holding the name recorded by the file or element
            // constructor.
            get { return new [] { _originalFileName }; }
        }

        [Obsolete("No more available in .Net8")]
        public static LoggingConfiguration AppConfig
        {
            get { return new LoggingConfiguration(NlogConfig.XmlLoggingConfiguration.AppConfig); }
        }

        public bool? InitializeSucceeded
        {
            get { return _xmlConfig.InitializeSucceeded; }
        }

        /// <summary>
        /// Reload uses the single-argument constructor, so ignoreErrors is false, and a file that
        /// cannot be read throws out of Reload. A null or false InitializeSucceeded keeps the
        /// current instance.
        /// </summary>
        public override LoggingConfiguration Reload()
        {
            var reloaded = new XmlLoggingConfiguration(_originalFileName);
            if (reloaded.InitializeSucceeded.HasValue)
            {
                if (reloaded.InitializeSucceeded.Value)
                {
                    return reloaded;
                }
            }

            return this;
        }
    }
}
