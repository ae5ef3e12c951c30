/*
 * Returns the product code of the current version that the serial number's license matches, and
 * requires that code to be nine characters long.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valvavel.Bootstrapper.UI.Common.ConfigurationManager.Utilities
{
    public static class MaterialNumberHelper
    {
        public static string GetMaterialNumber(string serialNumber)
        {
            IList<string> productCodes = LicenseHandler.GetProductCodesForCurrentVersion();

            if (productCodes == null)
            {
                throw new ArgumentNullException("productCodes");
            }

            if (productCodes.Count() == 0)
            {
                return null;
            }

            // First throws InvalidOperationException when no code matches, so the empty-list check
            // above is the only path that returns null.
            string productCode = productCodes.First(productCode_ => LicenseHandler.LicenseMatchesProductCode(serialNumber, productCode_));
            if (string.IsNullOrEmpty(productCode) || productCode.Length != 9)
            {
                throw new ArgumentException("The product code must have a length of 9. The product code is " + productCode);
            }
            return productCode;
        }
    }
}
