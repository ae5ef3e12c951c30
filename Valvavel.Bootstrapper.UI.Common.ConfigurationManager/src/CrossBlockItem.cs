/*
 * Base class for configured block entries such as ApplicationBlockItem and LineBlockItem. The
 * constructor reads a name, integer major and minor version bounds, a ScoutType and a message
 * reference from an XML node, and takes the Guid from a name-to-Guid map. Subclasses only set
 * CrossBlockItemType.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

// ReSharper disable once CheckNamespace
namespace Valvavel.Bootstrapper.UI.Common.ConfigurationManager
{
    public abstract class CrossBlockItem
    {
        protected CrossBlockItem(XmlNode node, Dictionary<string, Guid> guids)
        {
            // With a null node, null attributes or a null map nothing is read, so every property
            // keeps its default, including 0 rather than -1 for the minor bounds.
            if (node != null && node.Attributes != null && guids != null)
            {
                XmlAttribute attribute1 = node.Attributes["name"]; if (attribute1 != null) { Name = attribute1.Value; }
                // Bounds are plain integers parsed with the invariant culture; a non-numeric value
                // throws FormatException, and an absent major bound stays 0.
                XmlAttribute attribute = node.Attributes["minversion"]; if (attribute != null) { MinimumVersion = int.Parse(attribute.Value, CultureInfo.InvariantCulture); }
                // -1 marks an absent minor bound: minversion="3" without minversionminor gives
                // MinimumVersion 3 and MinimumVersionMinor -1.
                XmlAttribute attributeMinor = node.Attributes["minversionminor"]; if (attributeMinor != null) { MinimumVersionMinor = int.Parse(attributeMinor.Value, CultureInfo.InvariantCulture); } else { MinimumVersionMinor = -1; }
                XmlAttribute attribute2 = node.Attributes["maxversion"]; if (attribute2 != null) { MaximumVersion = int.Parse(attribute2.Value, CultureInfo.InvariantCulture); }
                XmlAttribute attribute2Minor = node.Attributes["maxversionminor"]; if (attribute2Minor != null) { MaximumVersionMinor = int.Parse(attribute2Minor.Value, CultureInfo.InvariantCulture); } else { MaximumVersionMinor = -1; }
                XmlAttribute attribute3 = node.Attributes["type"];
                if (attribute3 != null)
                {
                    // Without a type attribute, ScoutType keeps its default value.
                    ScoutType = ScoutSettings.GetScoutTypeByName(attribute3.Value);
                }

                XmlAttribute attribute4 = node.Attributes["text"]; if (attribute4 != null) { ErrorMessageReference = attribute4.Value; }
                // Guid stays Guid.Empty when the name is not a key of the map.
                if (guids.ContainsKey(Name))
                {
                    Guid = guids[Name];
                }
            }
        }

        public CrossBlockItemType CrossBlockItemType { get; protected set; }
        public string Name { get; }
        public Guid Guid { get; }
        public int MinimumVersion { get; set; }
        public int MaximumVersion { get; set; }
        public ScoutType ScoutType { get; }
        public string ErrorMessageReference { get; set; }

        public int MinimumVersionMinor { get; set; }
        public int MaximumVersionMinor { get; set; }
    }
}
