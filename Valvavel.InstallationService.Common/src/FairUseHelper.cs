using System;
using LXFAIRUSELib;

namespace Valvavel.InstallationService.Common
{
    /// <summary>
    /// Opens the fairuse licence record of an installed product.
    /// </summary>
    public static class FairUseHelper
    {
        /// <summary>
        /// The licence record of the product code (MSI product code or bundle code, in braces), or
        /// null when the product holds no licence.
        /// </summary>
        public static IFairUse7 GetFairUse(string productCode)
        {
            if (string.IsNullOrEmpty(productCode))
                return null;

            IFairUse7 fairUse = new FairUse7Class();
            return fairUse.Open(productCode) ? fairUse : null;
        }
    }
}
