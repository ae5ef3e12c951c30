/*
 * Returns the serial numbers stored in one year's fair-use XML file. The file is located and
 * loaded through FairuseXmlFileManager, so its missing-file and bad-format exceptions pass
 * straight to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using Valvavel.Bootstrapper.Engine;
using Valvavel.Bootstrapper.UI.Common.ConfigurationManager;

namespace Valvavel.LxFairuse
{
    public class FairuseReader
    {
        public List<string> Read(string dataPath, string year)
        {
            InstallationEngine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "Datapath = " + dataPath);
            InstallationEngine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "Year = " + year);
            string filename = FairuseXmlFileManager.GenerateFilename(dataPath, year);

            XDocument doc = FairuseXmlFileManager.LoadXml(filename);

            // Reverse walks document order backwards; because FairuseWriter appends each product
            // at the end of the root, the most recently written serial comes first.
            return (from node in doc.Root.Descendants("seriennummer").Reverse()
                    select node.Value).ToList();
        }
    }
}
