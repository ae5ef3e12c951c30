/*
 * Builds the per-year fair-use file path and loads that file as XML for FairuseReader and
 * FairuseWriter. LoadXml ignores DTDs and resolves no external resources. When the content fails
 * to parse, LoadXml moves the file aside under a timestamped "badformat" name in the same folder
 * before rethrowing, so a later write starts a fresh file.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using System.IO;

using Valvavel.Bootstrapper.Engine;

namespace Valvavel.Bootstrapper.UI.Common.ConfigurationManager
{
    public static class FairuseXmlFileManager
    {
        public static String GenerateFilename(String dataPath, String year)
        {
            // An empty year throws ArgumentNullException as well as null. For example, year "21"
            // with data path "D" gives D\stpconfig\lxseriennummern_21.xml on Windows.
            if (string.IsNullOrEmpty(year))
                throw new ArgumentNullException("year", "The parameter is null or empty.");

            return Path.Combine(dataPath, "stpconfig", "lxseriennummern_" + year + ".xml");
        }

        internal static Boolean TryRenameToBadFile(String filename)
        {
            try
            {
                // Any failure is logged and reported as false instead of thrown. This includes a
                // target name that already exists because two files were renamed within the same
                // second.
                string renamedFileName = GenerateBadName(Path.GetDirectoryName(filename), DateTime.Now);
                File.Move(filename, renamedFileName);
            }
            catch (Exception ex)
            {
                InstallationEngine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "exception while renaming file because of bad format");
                InstallationEngine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, ex.Message);
                return false;
            }

            return true;
        }

        public static String GenerateBadName(String dataPath, DateTime timestamp)
        {
            // The timestamp is given to the second, as year-month-day_hour-minute-second after the
            // "lxsnr_badformat_" prefix.
            return Path.Combine(dataPath, "lxsnr_badformat_" + timestamp.ToString("yyyy-MM-dd_HH-mm-ss") + ".xml");
        }

        internal static XDocument LoadXml(String filename)
        {
            XDocument doc;

            try
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.DtdProcessing = DtdProcessing.Ignore;
                settings.XmlResolver = null;

                using (XmlReader reader = XmlReader.Create(filename, settings))
                {
                    doc = XDocument.Load(reader);
                }
            }
            catch (FileNotFoundException ex)
            {
                throw new FileNotFoundException("The fairuse xml file \"" + filename + "\" not found", ex);
            }
            catch (XmlException ex)
            {
                // The XmlException is thrown whether or not the rename succeeded.
                FairuseXmlFileManager.TryRenameToBadFile(filename);
                throw new XmlException("The fairuse xml file \"" + filename + "\" has a bad format and cannot be used", ex);
            }

            return doc;
        }
    }
}
