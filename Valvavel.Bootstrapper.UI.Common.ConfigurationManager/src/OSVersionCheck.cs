/*
 * Holds one operating system version rule from the bundle configuration; the XML node supplies a
 * scout type, a message text and an integer version. The six derived classes add no behavior of
 * their own. They differ only in their type, so the type chosen is what tells their roles apart.
 */
using System;
using System.Globalization;
using System.Xml;

namespace Valvavel.Bootstrapper.UI.Common.ConfigurationManager
{
    public abstract class OSVersionCheck
    {
	    public ScoutType ScoutType { get; set; }

	    public string Message { get; set; }

	    public int Version { get; private set; }

	    /// <summary>
	    /// A null node, or one without attributes, leaves ScoutType and Message at their defaults
	    /// and Version at 0. Otherwise the type, text and version attributes must all be present.
	    /// </summary>
	    protected OSVersionCheck(XmlNode node)
        {
            if (node != null && node.Attributes != null)
            {
                ScoutType =
                    ScoutSettings.GetScoutTypeByName(node.Attributes["type"].Value);

                Message = node.Attributes["text"].Value;

                // Parsed with the current culture, unlike the invariant parse in ProductCodeTag;
                // for example, "10" gives 10.
                Version =
                    Int32.Parse(node.Attributes["version"].Value,
                                CultureInfo.CurrentCulture);
            }
        }
    }

    public class WorkstationOSVersionMinRequiredCheck : OSVersionCheck
	{
		public WorkstationOSVersionMinRequiredCheck(XmlNode node)
			: base(node)
		{
		}
	}

	public class WorkstationOSVersionMinRecommendedCheck : OSVersionCheck
	{
		public WorkstationOSVersionMinRecommendedCheck(XmlNode node)
			: base(node)
		{
		}
	}

	public class WorkstationOSVersionMaxRecommendedCheck : OSVersionCheck
	{
		public WorkstationOSVersionMaxRecommendedCheck(XmlNode node)
			: base(node)
		{
		}
	}

	public class ServerOSVersionMinRequiredCheck : OSVersionCheck
	{
		public ServerOSVersionMinRequiredCheck(XmlNode node)
			: base(node)
		{
		}
	}

	public class ServerOSVersionMinRecommendedCheck : OSVersionCheck
	{
		public ServerOSVersionMinRecommendedCheck(XmlNode node)
			: base(node)
		{
		}
	}

	public class ServerOSVersionMaxRecommendedCheck : OSVersionCheck
	{
		public ServerOSVersionMaxRecommendedCheck(XmlNode node)
			: base(node)
		{
		}
	}
}
