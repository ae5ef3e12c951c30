/*
 * Passes its XML node to the OSVersionCheck constructor and adds no behaviour of its own.
 */
using System.Xml;
using Microsoft.Win32;

namespace Valvavel.Bootstrapper.UI.Common.ConfigurationManager
{
    public class OSVersionMinRecommendedCheck : OSVersionCheck
    {
        public OSVersionMinRecommendedCheck(XmlNode node)
            : base(node)
        {
        }
    }
}
