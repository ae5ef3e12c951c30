/*
 * Holds one base product entry read from a baseproduct XML element: a name plus optional minimum
 * and maximum versions. All three values are fixed at construction and exposed read-only, and
 * BootstrapperConfiguration builds one per addonbaseproducts/baseproduct node.
 */
using System;
using System.Xml;

// ReSharper disable once CheckNamespace
namespace Valvavel.Bootstrapper.UI.Common.ConfigurationManager
{
    public class AddOnBaseProduct
    {
        private readonly string _name;
        private readonly Version _minVersion;
        private readonly Version _maxVersion;

        public AddOnBaseProduct(XmlNode node)
        {
            if (node != null && node.Attributes != null)
            {
                var attribute = node.Attributes["name"]; if (attribute != null) { _name = attribute.Value; }
                // Version.Parse needs two to four dot-separated numbers, so "5.2" parses but "5"
                // throws; an absent attribute leaves the bound null.
                attribute = node.Attributes["minversion"]; if (attribute != null) { _minVersion = Version.Parse(attribute.Value); }
                attribute = node.Attributes["maxversion"]; if (attribute != null) { _maxVersion = Version.Parse(attribute.Value); }                
            }
        }

        public Version MinVersion
        {
            get { return _minVersion; }
        }

        public Version MaxVersion
        {
            get { return _maxVersion; }
        }

        public string Name
        {
            get { return _name;}
        }
    }
}
