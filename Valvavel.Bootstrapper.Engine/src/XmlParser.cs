/*
 * Builds a table of display strings from content.xml next to the executing assembly, and reads or
 * writes the user's usage-tracking consent in settings.xml under the common application data
 * folder. Every method works on the Settings object given to the constructor. ReplaceVariables
 * reads values from it, ReadSettingsXml sets its SendFeedback flag, and WriteSettingsXml saves
 * that flag back to disk. Placeholders in a string are resolved while the strings are loading, so
 * any string that uses $(SETUPTYPE) depends on the InstallMode keys having been added to the
 * dictionary before it.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

#endregion

namespace Valvavel.Bootstrapper.Engine
{
    public class XmlParser
    {
        // Filename of the string resources file
        private static readonly string _stringResourceFileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "content.xml");

        // Dictionary containing all string resources
        private Dictionary<string, string> _stringResources = new Dictionary<string, string>();

        /// <summary>
        /// Shared with the caller: ReadSettingsXml changes this instance and returns it, and
        /// ReplaceVariables looks up placeholder values in it.
        /// </summary>
        private Settings _settings;

        /// <summary>
        /// Constructor for the class "XmlParser"
        /// </summary>
        /// <param name="settings"></param>
        public XmlParser(Settings settings)
        {
            _settings = settings;
        }

        /// <summary>
        /// Method to load the strings from the content.xml
        /// </summary>
        /// <remarks>DD1: Bindingtyp - Content.xml</remarks>
        public Dictionary<string, string> LoadStringResourceDictionary()
        {
            // The same dictionary instance is cleared and refilled on every call, so a dictionary
            // returned by an earlier call changes too.
            _stringResources.Clear();
            // When content.xml is missing, LoadSourceFile returns an empty document, no nodes
            // match, and the result is an empty dictionary.
            XmlNodeList nodes = LoadSourceFile(_stringResourceFileName).SelectNodes("/strings/string");
            if (nodes != null)
            {
                foreach (XmlNode node in nodes)
                {
                    if (node.Attributes != null)
                    {
                        // Each string element needs both a key and a value attribute.
                        string key = node.Attributes["key"].Value;
                        string resource = node.Attributes["value"].Value;

                        // Keys are added in document order, so a $(SETUPTYPE) lookup only finds
                        // InstallMode entries that appear earlier in content.xml.
                        resource = ReplaceVariables(resource);
                        // This runs after substitution, so a literal backslash-n that comes from a
                        // substituted value also becomes a line break.
                        resource = resource.Replace(@"\n", Environment.NewLine);

                        // Add throws on a duplicate key, and that exception is not caught here.
                        _stringResources.Add(key, resource);
                    }
                }
            }

            return _stringResources;
        }

        /// <summary>
        /// Replaces each $(Name) token, where Name is letters and digits only. A value from
        /// Settings takes priority over an engine variable, and a token that neither source knows
        /// stays as written. Any exception ends the loop, and the string is returned with the
        /// replacements made up to that point.
        /// </summary>
        private string ReplaceVariables(string originalValue)
        {
            string changedValue = originalValue;
            try
            {
                Regex regexObj = new Regex(@"\$\([A-Za-z0-9]*\)");
                foreach (Match matchResult in regexObj.Matches(changedValue))
                {
                    string variableName = matchResult.Groups[0].Value.Replace("$(", "").Replace(")", "");
                    // SETUPTYPE is mapped to a localized label rather than inserted as its raw
                    // value. For example, "Mode: $(SETUPTYPE)" with a setting of "3" becomes
                    // "Mode: " followed by the InstallModeClient string.
                    if (string.CompareOrdinal(variableName, "SETUPTYPE") == 0)
                    {
                        switch (Convert.ToString(_settings.GetSettingValue(variableName)))
                        {
                            case "2":
                                // String.Replace replaces every occurrence of the token, so a
                                // later match of the same token finds nothing left to replace.
                                changedValue = changedValue.Replace(matchResult.Groups[0].Value, _stringResources["InstallModeServer"]);
                                break;
                            case "3":
                                changedValue = changedValue.Replace(matchResult.Groups[0].Value, _stringResources["InstallModeClient"]);
                                break;
                            default:
                                // Any other value, null included, falls back to
                                // InstallModeSingleplace. If that key has not been loaded yet, the
                                // lookup throws and the catch returns the partly substituted
                                // string.
                                changedValue = changedValue.Replace(matchResult.Groups[0].Value, _stringResources["InstallModeSingleplace"]);
                                break;
                        }
                    }
                    else
                    {
                        if (_settings.GetSettingValue(variableName) != null)
                        {
                            changedValue = changedValue.Replace(matchResult.Groups[0].Value, Convert.ToString(_settings.GetSettingValue(variableName)));
                        }
                        else
                        {
                            // Only reached when Settings has no value for the name.
                            if (InstallationEngine.GetVariable(variableName) != null)
                            {
                                changedValue = changedValue.Replace(matchResult.Groups[0].Value, Convert.ToString(InstallationEngine.GetVariable(variableName)));
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }
            return changedValue;
        }

        /// <summary>
        /// Returns an empty XmlDocument when the file does not exist, so callers never receive
        /// null.
        /// </summary>
        private static XmlDocument LoadSourceFile(string stringResourceFileName)
        {
            XmlDocument xmlDoc = new XmlDocument();

            // Check, if file exists
            if (File.Exists(stringResourceFileName))
            {
                xmlDoc.Load(stringResourceFileName);
            }

            return xmlDoc;
        }

        /// <summary>
        /// Method to read out data from settings.xml file stored in common application folder
        /// </summary>
        /// <remarks>DD1: Bindingtyp - settings.xml</remarks>
        public Settings ReadSettingsXml()
        {
            // Cleared first, so the flag stays false whenever the file is absent or cannot be
            // read.
            _settings.SendFeedback = false;
            try
            {
                string commonAppFolderPath = _settings.GetBurnVariable("CommonAppDataFolder").ToString();
                commonAppFolderPath = Path.Combine(commonAppFolderPath, "Tallatix");

                if (File.Exists(Path.Combine(commonAppFolderPath, "settings.xml")))
                {
                    // Reads the first UsageTracking element, which must have a GrantedByUser
                    // child, and parses its text as an invariant integer: "1" gives true and "0"
                    // gives false. If that child is missing or the text is not a number, an
                    // exception is thrown, which the catch below logs.
                    if (Convert.ToInt32(XDocument.Load(Path.Combine(commonAppFolderPath, "settings.xml"))
                            .Descendants("UsageTracking")
                            .Where(xml => xml.Element("GrantedByUser").Name == "GrantedByUser").FirstOrDefault()
                            .Value, CultureInfo.InvariantCulture) > 0)
                    {
                        _settings.SendFeedback = true;
                    }
                }
            }
            catch (Exception ex)
            {
                InstallationEngine.Log(LogLevel.Standard, "Exception in LicenseInstallPathPage.ReadXML: " + ex.Message + ", " + ex.TargetSite);
                // Returns early, so the SendFeedback value is not logged on this path.
                return _settings;
            }
            InstallationEngine.Log(LogLevel.Standard, "SendFeedback value:" + _settings.SendFeedback.ToString());
            return _settings;
        }

        /// <summary>
        /// Saves the SendFeedback flag as GrantedByUser "1" or "0" in settings.xml. It creates the
        /// folder and the file if they are missing, and any exception is logged without being
        /// thrown on.
        /// </summary>
        public void WriteSettingsXml()
        {
            string grantedValue = "0";
            try
            {
                string commonAppFolderPath = _settings.GetBurnVariable("CommonAppDataFolder").ToString();
                commonAppFolderPath = Path.Combine(commonAppFolderPath, "Tallatix");


                if (_settings.SendFeedback)
                {
                    grantedValue = "1";
                }

                if (File.Exists(Path.Combine(commonAppFolderPath, "settings.xml")))
                {
                    XDocument objSettingsXDoc = XDocument.Load(Path.Combine(commonAppFolderPath, "settings.xml"));
                    //Check if UsageTracking exists
                    bool usageTrackingExists = objSettingsXDoc.Descendants("UsageTracking").Any();

                    // If no GrantedByUser exists yet, one is added to the last UsageTracking
                    // element. If there is no UsageTracking either, one is created under the last
                    // Settings element first.
                    if (!objSettingsXDoc.Descendants("GrantedByUser").Any())
                    {
                        if (usageTrackingExists)
                        {
                            objSettingsXDoc.Descendants("UsageTracking").Last()
                                .Add(new XElement("GrantedByUser", grantedValue));
                            objSettingsXDoc.Save(Path.Combine(commonAppFolderPath, "settings.xml"));
                        }
                        else
                        {
                            objSettingsXDoc.Descendants("Settings").Last().Add(new XElement("UsageTracking"));
                            objSettingsXDoc.Descendants("UsageTracking").Last().Add(new XElement("GrantedByUser", grantedValue));
                            objSettingsXDoc.Save(Path.Combine(commonAppFolderPath, "settings.xml"));
                        }
                    }
                    else
                    {
                        //if UsageTracking exists
                        if (usageTrackingExists)
                        {
                            // Expects exactly one UsageTracking element, and it must have a
                            // GrantedByUser child. If a GrantedByUser element exists only outside
                            // UsageTracking, nothing is written.
                            objSettingsXDoc.Descendants("UsageTracking")
                                .Where(node => node.Element("GrantedByUser").Name == "GrantedByUser").Single()
                                .Element("GrantedByUser").Value = grantedValue;
                            objSettingsXDoc.Save(Path.Combine(commonAppFolderPath, "settings.xml"));
                        }
                    }
                }
                else
                {
                    // A new file gets the minimal structure Settings/UsageTracking/GrantedByUser.
                    XDocument doc = new XDocument(new XElement("Settings", new XElement("UsageTracking", new XElement("GrantedByUser", grantedValue))));
                    if (!Directory.Exists(commonAppFolderPath))
                    {
                        Directory.CreateDirectory(commonAppFolderPath);
                    }
                    doc.Save(Path.Combine(commonAppFolderPath, "settings.xml"));

                }
            }
            catch (Exception exception)
            {
                InstallationEngine.Log(LogLevel.Standard, "WriteSettingsXml: " + exception.Message + ", " + exception.TargetSite);
            }
            // Logged on every path, including after a caught exception.
            InstallationEngine.Log(LogLevel.Standard, "Write SendFeedback in settings.xml:" + _settings.SendFeedback.ToString());
        }
    }
}
