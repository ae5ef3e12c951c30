/*
 * Concrete NetFrameworkCheck that adds nothing to the base class's parsing.
 */
using System.Xml;

namespace Valvavel.Bootstrapper.UI.Common.ConfigurationManager
{
    public class NetFrameworkMinRecomendedCheck : NetFrameworkCheck
    {
        public NetFrameworkMinRecomendedCheck(XmlNode node) : base(node)
        {
        }
    }
}
