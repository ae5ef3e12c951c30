/*
 * Maps product ids, MSI upgrade codes, company names and the client-server flag to each other
 * using a ProductCodeMapping.xml resource embedded in this assembly. Each lookup reloads that
 * resource, selects /map/productcode elements by one attribute value, and reads another attribute.
 * An upgrade code can map to several ids; GetProductId narrows these with the FairUse licence data
 * of the installed product and otherwise falls back to the first mapped id. Company names are
 * gathered once, when the type is first used.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using LXFAIRUSELib;
using NLog;

namespace Valvavel.InstallationService.Common
{
    public sealed class ProductCodeMapper
    {
        private ProductCodeMapper()
        {
        }

        /// <summary>
        /// company names read from the embedded mapping xml
        /// </summary>
        public static IList<string> CompanyNames
        {
            get { return _companyNames; }
        }

        /// <summary>
        /// Candidate ids come from the mapping. FairUse is queried with the product code found for
        /// this upgrade code, and each serial in its semicolon-separated list is turned into a
        /// product id. The first such id that is also a candidate is returned. If none matches, or
        /// FairUse is null or throws, the method returns the first candidate, or an empty string
        /// when the mapping has none.
        /// </summary>
        public static string GetProductId(Guid msiUpgradeCode)
        {
            IList<string> productIds = GetProductIdList(msiUpgradeCode);

            try
            {
                IFairUse7 fairUse = FairUseHelper.GetFairUse(MsiHelper.GuidToString(MsiHelper.GetMsiProductCode(msiUpgradeCode)));
                if (fairUse != null)
                {
                    foreach (string serial in fairUse.GetSerialNrList().Split(new[] { ';' }))
                    {
                        string productId = fairUse.GetProductCodeFromSerialNr(serial);
                        if (productIds.Contains(productId))
                        {
                            return productId;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                PathHelper.NetsetupLogger.Error(e, "GetProductId.GetFairUse failed");
            }

            PathHelper.NetsetupLogger.Warn("No productId found in fairuse, returning first productId from mapping.xml");
            return productIds.FirstOrDefault() ?? string.Empty;
        }

        public static IList<string> GetProductIdList(Guid msiUpgradeCode)
        {
            // The upgrade code is formatted by MsiHelper.GuidToString and matched as
            // upgradecode="…"; every matching element contributes its id attribute.
            return GetProductCodeMappingAttributeList(string.Format(CultureInfo.InvariantCulture, "upgradecode=\"{0}\"", MsiHelper.GuidToString(msiUpgradeCode)), "id");
        }

        public static Guid GetMsiUpgradecode(string productId)
        {
            // Guid.Empty is returned when no element has this id or the element has no upgradecode
            // attribute.
            string ucGuid = GetProductCodeMappingAttribute(string.Format(CultureInfo.InvariantCulture, "id=\"{0}\"", productId), "upgradecode");
            if (!string.IsNullOrEmpty(ucGuid))
                return new Guid(ucGuid);
            return Guid.Empty;
        }

        public static string GetCompanyName(string productId)
        {
            string companyName = GetProductCodeMappingAttribute(string.Format(CultureInfo.InvariantCulture, "id=\"{0}\"", productId), "companyname");
            if (!string.IsNullOrEmpty(companyName))
                return companyName;
            // This is the fallback for unmapped ids; InitializeCompanyNames adds the same name, so
            // this result is also listed in CompanyNames.
            return "tallatix";
        }

        public static string GetCompanyName(Guid msiUpgradeCode)
        {
            return GetCompanyName(GetProductId(msiUpgradeCode));
        }

        public static bool IsClientServerProduct(string productId)
        {
            bool result;
            // bool.TryParse ignores case. A missing element or attribute yields an empty string,
            // which fails to parse, so the method returns false.
            if (!bool.TryParse(GetProductCodeMappingAttribute(string.Format(CultureInfo.InvariantCulture, "id=\"{0}\"", productId), "isclientserverproduct"), out result))
            {
                return false;
            }
            return result;
        }

        public static bool IsClientServerProduct(Guid msiUpgradeCode)
        {
            return IsClientServerProduct(GetProductId(msiUpgradeCode));
        }

        /// <summary>
        /// First throws if no embedded resource name ends with ProductCodeMapping.xml (compared
        /// case-insensitively), and then the type fails to initialize.
        /// </summary>
        private static readonly string ProductMappingXml = Assembly.GetExecutingAssembly().GetManifestResourceNames().First(name => name.EndsWith("ProductCodeMapping.xml", StringComparison.OrdinalIgnoreCase));
        /// <summary>
        /// This field must stay below ProductMappingXml, because static fields initialize in
        /// textual order and InitializeCompanyNames reads that field.
        /// </summary>
        private static readonly IList<string> _companyNames = InitializeCompanyNames();

        /// <summary>
        /// initializes mapping assembly resource embedded xml into list of company names
        /// </summary>
        private static IList<string> InitializeCompanyNames()
        {
            using (Stream productmap = Assembly.GetExecutingAssembly().GetManifestResourceStream(ProductMappingXml))
            {
                List<string> resourceList =
                    XDocument.Load(productmap).Descendants().Attributes("companyname")
                        .Select(i => i.Value)
                        .ToList();
                // Adds the default name that GetCompanyName returns so it is listed even when the
                // mapping never names it; Distinct removes the duplicate when the mapping does
                // name it.
                resourceList.Add("tallatix");

                // returns list of distinct company names
                return resourceList.Distinct().ToList();
            }
        }

        /// <summary>
        /// Fetches the attribute of the specified Tallatix product code mapping xml
        /// </summary>
        /// <param name="xpath">Xpath expression for selecting the product code mapping node, e.g. "id='AS2011'"</param>
        /// <param name="attributeName">Attribute which should be looked up</param>
        private static string GetProductCodeMappingAttribute(string xpath, string attributeName)
        {
            XmlDocument productCodeMapping = new XmlDocument();
            using (Stream productmap = Assembly.GetExecutingAssembly().GetManifestResourceStream(ProductMappingXml))
            {
                productCodeMapping.Load(productmap);
            }

            // The caller's predicate is inserted as given, so it must already be an attribute test
            // with a quoted value, such as id="value".
            XmlNode productCodeMappingNode = productCodeMapping.SelectSingleNode(string.Format(CultureInfo.InvariantCulture, "/map/productcode[@{0}]", xpath));

            if (productCodeMappingNode != null && productCodeMappingNode.Attributes != null && productCodeMappingNode.Attributes[attributeName] != null)
            {
                return productCodeMappingNode.Attributes[attributeName].Value;
            }

            return string.Empty;

        }

        private static List<string> GetProductCodeMappingAttributeList(string xpath, string attributeName)
        {
            List<string> result = new List<string>();

            XmlDocument productCodeMapping = new XmlDocument();
            using (Stream productmap = Assembly.GetExecutingAssembly().GetManifestResourceStream(ProductMappingXml))
            {
                productCodeMapping.Load(productmap);
            }

            // Uses the same selection as GetProductCodeMappingAttribute, but collects all matching
            // elements in document order.
            XmlNodeList productCodeMappingNodes = productCodeMapping.SelectNodes(string.Format(CultureInfo.InvariantCulture, "/map/productcode[@{0}]", xpath));

            if (productCodeMappingNodes != null)
            {
                foreach (XmlNode node in productCodeMappingNodes)
                {
                    if (node.Attributes != null)
                    {
                        result.Add(node.Attributes[attributeName].Value);
                    }
                }
            }

            return result;
        }
    }
}
