/*
 * Represents one fairusebit entry: the constructor stores the name in lower case together with a
 * ScoutType and a message reference, and IsCheckOkay reports whether a given LicenseBits passes.
 * BootstrapperConfiguration creates one per fairusebits/fairusebit node, and the entry blocks only
 * when the license bit its name selects is exactly true.
 */
using System.Globalization;
using System.Xml;

// ReSharper disable once CheckNamespace
namespace Valvavel.Bootstrapper.UI.Common.ConfigurationManager
{
    public class FairuseBitBlockItem
    {
        /// <summary>
        /// Lower-cased so the switch in IsCheckOkay matches whatever case the XML uses; null when
        /// the name attribute is absent, which matches no case.
        /// </summary>
        private readonly string _bitName;
        private readonly ScoutType _scoutType;
        private readonly string _errorMessageReference;

        public ScoutType ScoutType
        {
            get { return _scoutType; }
        }

        public string ErrorMessageReference
        {
            get { return _errorMessageReference; }
        }

        public FairuseBitBlockItem(XmlNode node)
            {
                if (node != null && node.Attributes != null)
                {
                    // Example: name="NotDemo" is stored as "notdemo".
                    XmlAttribute attribute = node.Attributes["name"]; if (attribute != null) { _bitName = attribute.Value.ToLower(CultureInfo.CurrentCulture); }
                    XmlAttribute attribute3 = node.Attributes["type"];
                    if (attribute3 != null)
                    {
                        string typeString = attribute3.Value;
                        // Without a type attribute, _scoutType keeps its default value.
                        _scoutType = ScoutSettings.GetScoutTypeByName(typeString);
                    }

                    XmlAttribute attribute4 = node.Attributes["text"]; if (attribute4 != null) { _errorMessageReference = attribute4.Value; }
                }
            }

            /// <summary>
            /// Returns false only when licenseBits is not null, the stored name matches a case, and
            /// that bit is exactly true; "== true" on a bool? is false for null. A false or null
            /// bit, an unknown or missing name, or a null licenseBits all give true. Example: name
            /// "demo" with Demo = true returns false, and with Demo = null it returns true.
            /// </summary>
            public bool IsCheckOkay(LicenseBits licenseBits)
            {
            if (licenseBits != null)
            {
                // No default branch exists, so a name outside these cases falls through to the
                // final return true.
                switch (_bitName)
                {
                    case "demo":
                        if (licenseBits.Demo == true)
                            return false;
                        break;
                    case "plus":
                        if (licenseBits.Plus == true)
                            return false;
                        break;
                    case "mobile":
                        if (licenseBits.Mobile == true)
                            return false;
                        break;
                    case "handwerk":
                        if (licenseBits.Handwerk == true)
                            return false;
                        break;
                    case "hauptrechner":
                        if (licenseBits.HauptRechner == true)
                            return false;
                        break;
                        // The not* cases read bits that LicenseBits derives by negation, so
                        // "notdemo" blocks when Demo was false and passes when Demo was null.
                        case "notdemo":
                            if (licenseBits.NotDemo == true)
                                return false;
                            break;
                        case "notplus":
                            if (licenseBits.NotPlus == true)
                                return false;
                            break;
                        case "handel":
                            if (licenseBits.Handel == true)
                                return false;
                            break;
                        case "echterberater":
                            if (licenseBits.EchterBerater == true)
                                return false;
                            break;
                        case "notechterberater":
                            if (licenseBits.NotEchterBerater == true)
                                return false;
                            break;
                        case "nottaxman":
                            if (licenseBits.NotTaxman == true)
                                return false;
                            break;
                        case "quickbooks":
                            if (licenseBits.QuickBooks == true)
                                return false;
                            break;
                        case "netz":
                            if (licenseBits.Netz == true)
                                return false;
                            break;
                        case "start":
                            if (licenseBits.Start == true)
                                return false;
                            break;
                        case "deluxe":
                            if (licenseBits.Deluxe == true)
                                return false;
                            break;
                        case "regular":
                            if (licenseBits.Regular == true)
                                return false;
                            break;
                        case "homebiz":
                            if (licenseBits.HomeBiz == true)
                                return false;
                            break;
                        case "lite":
                            if (licenseBits.Lite == true)
                                return false;
                            break;
                        case "haushaltsbuch":
                            if (licenseBits.HausHaltsBuch == true)
                                return false;
                            break;
                        case "standard":
                            if (licenseBits.Standard == true)
                                return false;
                            break;
                    }
            }

            // Reached whenever no matching bit was true.
            return true;
        }
    }
}
