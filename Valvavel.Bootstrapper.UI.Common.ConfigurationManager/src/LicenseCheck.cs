/*
 * Reads the licensecheck section of a bundle configuration XML document into a LicenseCheck object
 * and turns each allowed productcode element into a ProductCodeTag. All parsing happens once, in
 * the constructor; after that only Required can change. When the section is absent the defaults
 * stay: not required, empty type and fairuse path, and no product codes. ProductCodeTag keeps a
 * code together with its optional minor version, using -1 when the element has no version
 * attribute.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace Valvavel.Bootstrapper.UI.Common.ConfigurationManager
{
    public class LicenseCheck
    {
        private bool _required;
        private string _licenseType;
        private readonly List<ProductCodeTag> _allowedProductCodes;
        private string _fairusePath;

        public bool Required
        {
            get => _required;
            set => _required = value;
        }

        public string LicenseType => _licenseType;

        /// <summary>
        /// Returns the internal list itself, not a copy, so entries a caller adds are seen by
        /// everyone holding this object.
        /// </summary>
        public IList<ProductCodeTag> AllowedProductCodes => _allowedProductCodes;

        public string FairusePath => _fairusePath;

        public LicenseCheck(XmlDocument xmlDoc)
        {
            _required = false;
            _licenseType = string.Empty;
            _fairusePath = string.Empty;
            _allowedProductCodes = new List<ProductCodeTag>();

            Initialize(xmlDoc);
        }

        private void Initialize(XmlDocument xmlDoc)
        {
            XmlNode licenseCheckNode = xmlDoc.SelectSingleNode("/bundleconfiguration/licensecheck");

            if (licenseCheckNode != null)
            {
                if (licenseCheckNode.Attributes != null)
                {
                    // Both attributes are read whenever the node has attributes. If either is
                    // missing, its indexer yields null and .Value throws. bool.Parse accepts only
                    // "true" or "false", ignoring case and surrounding whitespace.
                    _required = bool.Parse(licenseCheckNode.Attributes["required"].Value);
                    _licenseType = licenseCheckNode.Attributes["type"].Value;
                }

                XmlNodeList allowedProductCodesList = xmlDoc.SelectNodes("/bundleconfiguration/licensecheck/allowedproductcodes/productcode");

                if (allowedProductCodesList != null)
                {
                    // Elements without attributes are skipped. A present element that lacks
                    // "value" throws, while a missing "version" is passed as null and yields minor
                    // version -1.
                    _allowedProductCodes.AddRange((from XmlNode code in allowedProductCodesList where code.Attributes != null select new ProductCodeTag(code.Attributes["value"].Value, code.Attributes["version"])));
                }

                XmlNode fairuseNode = xmlDoc.SelectSingleNode("/bundleconfiguration/licensecheck/fairusepath");
                
                if (fairuseNode != null && fairuseNode.Attributes != null)
                {
                    _fairusePath = fairuseNode.Attributes["value"].Value;
                }
            }
        }
    }

    public class ProductCodeTag
    {
        private string _productCode;
        private int _minorVersion;

        public string ProductCode => _productCode;

        public int MinorVersion => _minorVersion;

        public ProductCodeTag(string productCode, XmlAttribute version)
        {
            if(version != null)
            {
                _productCode = productCode;
                // Parsed with the invariant culture, so "3" gives 3 whatever the machine locale
                // is; non-numeric text throws FormatException.
                _minorVersion = int.Parse(version.Value, CultureInfo.InvariantCulture);
            }
            else
            {
                _productCode = productCode;
                _minorVersion = -1;
            }
        }
    }
}
