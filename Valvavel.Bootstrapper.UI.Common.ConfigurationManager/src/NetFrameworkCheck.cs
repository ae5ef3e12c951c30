/*
 * Abstract base for .NET Framework release checks: the constructor reads the type, text and an
 * integer release from the node, which must carry all three. Release is parsed with the current
 * culture.
 */
using System.Globalization;
using System.Xml;

// ReSharper disable once CheckNamespace
namespace Valvavel.Bootstrapper.UI.Common.ConfigurationManager
{
    public abstract class NetFrameworkCheck
    {

        public NetFrameworkCheck(XmlNode node)
        {
            if (node != null && node.Attributes != null)
            {
                ScoutType = ScoutSettings.GetScoutTypeByName(node.Attributes["type"].Value);
                Message = node.Attributes["text"].Value;
                Release = int.Parse(node.Attributes["release"].Value, CultureInfo.CurrentCulture);
            }
        }

        public ScoutType ScoutType { get; set; }

        public string Message { get; set; }

        public int Release { get; private set; }
    }
}
