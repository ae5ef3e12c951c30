/*
 * Abstract base for hardware checks configured in XML: the constructor reads the type and text
 * attributes, both required, into ScoutType and Message, and subclasses implement IsCheckOkay
 * against SystemSettings.
 */
using System.Xml;

// ReSharper disable once CheckNamespace
namespace Valvavel.Bootstrapper.UI.Common.ConfigurationManager
{
    public abstract class HardwareCheckItem
    {
        protected HardwareCheckItem(XmlNode node)
        {
            if (node != null && node.Attributes != null)
            {
                ScoutType = ScoutSettings.GetScoutTypeByName(node.Attributes["type"].Value);
                Message = node.Attributes["text"].Value;
            }
        }

        public abstract bool IsCheckOkay(SystemSettings systemSettings);

        public ScoutType ScoutType { get; set; }

        public string Message { get; set; }
    }
}
