/*
 * Checks the screen against a minimum width, height and color depth read from a hardware
 * requirement element. IsCheckOkay passes only when all three values meet or exceed those
 * minimums.
 */
using System.Globalization;
using System.Xml;

namespace Valvavel.Bootstrapper.UI.Common.ConfigurationManager
{
    public class ScreenResolutionHardwareCheck : HardwareCheckItem
    {
        private readonly int _resolutionX;
        private readonly int _resolutionY;
        private readonly int _colorDepth;

        public ScreenResolutionHardwareCheck(XmlNode node)
            : base(node)
        {
            if (node != null && node.Attributes != null)
            {
                // A missing attribute makes the indexer return null and throws here, while a null
                // node leaves all three minimums at zero.
                _resolutionX = int.Parse(node.Attributes["resolution_x"].Value, CultureInfo.CurrentCulture);
                _resolutionY = int.Parse(node.Attributes["resolution_y"].Value, CultureInfo.CurrentCulture);
                _colorDepth = int.Parse(node.Attributes["colordepth"].Value, CultureInfo.CurrentCulture);
            }
        }

        public override bool IsCheckOkay(SystemSettings systemSettings)
        {
            // Example: a minimum of 1024 by 768 at 32 bits fails on a 1280 by 720 screen, since
            // 720 is below 768.
            return systemSettings.ScreenResolutionX >= _resolutionX && systemSettings.ScreenResolutionY >= _resolutionY 
                && systemSettings.ColorDepth >= _colorDepth;
        }
    }
}
