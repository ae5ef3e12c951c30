/*
 * Checks that the system's total RAM is at least the amount in the node's raminmb attribute,
 * parsed with the current culture; the node's element name is kept as the check type.
 */
using System;
using System.Globalization;
using System.Xml;

namespace Valvavel.Bootstrapper.UI.Common.ConfigurationManager
{
    public class RamHardwareCheck : HardwareCheckItem
    {
        public string RamHardwareCheckType { get; set; }

        private readonly int _ramRequired;


        public RamHardwareCheck(XmlNode node)
            : base(node)
        {
            if (node != null && node.Attributes != null)
            {
                _ramRequired = Int32.Parse(node.Attributes["raminmb"].Value, CultureInfo.CurrentCulture);

                RamHardwareCheckType = node.Name;
            }
        }

        /// <summary>
        /// With no node or no attributes, _ramRequired stays 0, so any TotalRam of 0 or more
        /// passes.
        /// </summary>
        public override bool IsCheckOkay(SystemSettings systemSettings)
        {
            return systemSettings.TotalRam >= _ramRequired;
        }
    }
}
