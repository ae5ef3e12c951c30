/*
 * Records a serial number, with product name, version, year and timestamp, in a per-year XML file
 * under the data path. Write gets the file path from FairuseXmlFileManager. If the file exists,
 * Write loads it and appends a product element only when the serial is not yet present. Otherwise
 * it creates the directory and a new document with a "produkte" root. GenerateProductNode and
 * GenerateSerialNode build the elements, so a file written only by this class holds one "produkt"
 * element per distinct serial. Each step is logged through InstallationEngine.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using System.Globalization;

using Valvavel.Bootstrapper.Engine;
using Valvavel.Bootstrapper.UI.Common.ConfigurationManager;

namespace Valvavel.LxFairuse
{
    public class FairuseWriter
    {
        public void Write(string datapath, string year, string serial, string shortVersion, string productname)
        {
            InstallationEngine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "Datapath = " + datapath);
            InstallationEngine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "Year = " + year);
            InstallationEngine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "version = " + shortVersion);
            InstallationEngine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "productname = " + productname);

            string filename = FairuseXmlFileManager.GenerateFilename(datapath, year);

            // If the file exists but cannot be parsed, LoadXml renames it and throws, so Write
            // ends with that exception; the next call then finds no file and starts a new one.
            if (File.Exists(filename))
            {
                InstallationEngine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "The file '" + filename + "' exists");
                XDocument doc = FairuseXmlFileManager.LoadXml(filename);

                // The duplicate check is an exact, case-sensitive string comparison against every
                // "seriennummer" element at any depth.
                if (!(from node in doc.Root.Descendants("seriennummer")
                      where node.Value == serial
                      select node).Any())
                {
                    InstallationEngine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "The serialnumber not in fairusexmlfile. Write serialnumber.");
                    // add node for program
                    XElement product = GenerateProductNode(year, serial, shortVersion, productname, DateTime.Now);

                    doc.Root.Add(product);
                    // Save rewrites the whole file, with the new product element as the last child
                    // of the root.
                    doc.Save(filename);
                }
                else
                {
                    InstallationEngine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "The serialnumber is already in fairusexmlfile. No need to write serialnumber.");
                }
            }
            else
            {
                InstallationEngine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "The file '" + filename + "' does not exists, create File and write serialnumber.");

                // CreateDirectory also creates any missing parent folders above the stpconfig
                // folder.
                string file_path = Path.GetDirectoryName(filename);
                if (!Directory.Exists(file_path))
                {
                    InstallationEngine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "Create directory");
                    Directory.CreateDirectory(file_path);
                }

                XDocument doc = new XDocument(new XElement("produkte"));
                // add node for program
                XElement product = GenerateProductNode(year, serial, shortVersion, productname, DateTime.Now);
                doc.Root.Add(product);
                doc.Save(filename);
            }

            InstallationEngine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "Done.");
        }

        /// <summary>
        /// Builds a "produkt" element with name and version attributes and child elements for the
        /// serial, the year and the timestamp, in that order.
        /// </summary>
        public XElement GenerateProductNode(string year, string serial, string version, string productname, DateTime timeStamp)
        {
            XElement prodElement = new XElement("produkt",
                            new XAttribute("name", productname),
                            new XAttribute("version", version)
                    );
            XElement serialElement = GenerateSerialNode(serial);
            XElement yearNode = new XElement("jahr", year);
            // The "G" pattern with the German culture gives day.month.year followed by 24-hour
            // time with seconds, whatever the machine's own culture is.
            XElement timeStampNode = new XElement("zeitstempel", timeStamp.ToString("G", new CultureInfo("de-DE")));

            prodElement.Add(serialElement, yearNode, timeStampNode);

            return prodElement;
        }

        public XElement GenerateSerialNode(string serial)
        {
            return new XElement("seriennummer", serial);
        }
    }
}
