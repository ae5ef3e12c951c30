/*
 * Concrete NetFrameworkCheck with no behaviour beyond the base constructor's parsing.
 */
using System.Xml;

// ReSharper disable once CheckNamespace
namespace Valvavel.Bootstrapper.UI.Common.ConfigurationManager
{
    public class NetFrameworkMinRequiredCheck : NetFrameworkCheck
    {
        public NetFrameworkMinRequiredCheck(XmlNode node) : base(node)
        {
        }
    }
}
