/*
 * Declares the license queries the configuration manager uses: a setup call taking a fair-use XML
 * path and a product id, an update-guarantee end date lookup, a reseller flag, a serial-number
 * usage test, and a set of yes/no edition checks. Implementations answer each question on its own,
 * and the contract itself says nothing about call order.
 */
using System.Collections.Generic;

namespace Valvavel.Bootstrapper.UI.Common.ConfigurationManager.Api.Wrapper
{
    public interface ILicenseManagerInstalledVersion
    {
        /// <summary>
        /// Returns object, so callers must cast or inspect the result, because the concrete type is
        /// not fixed by this contract.
        /// </summary>
        object GetUpdateGuaranteeEndDate(IList<string> fairUseProductCodes);
        void Initialize(string pathToFairUseXml, string fairuseProductId);
        bool IsDeluxeVersionOfProductInstalled();
        bool IsDemoVersionOfProductInstalled();
        bool IsEchterBeraterVersionOfProductInstalled();
        bool IsHandelVersionOfProductInstalled();
        bool IsHandwerkVersionOfProductInstalled();
        bool IsHauptRechnerVersionOfProductInstalled();
        bool IsHaushaltsbuchVersionOfProductInstalled();
        bool IsHomeBizVersionOfProductInstalled();
        bool IsLiteVersionOfProductInstalled();
        bool IsMobileVersionOfProductInstalled();
        bool IsNetzVersionOfProductInstalled();
        bool IsPlusVersionOfProductInstalled();
        bool IsQuickBooksVersionOfProductInstalled();
        bool IsRegularVersionOfProductInstalled();
        bool IsReseller();
        bool IsSerialNumberUsed(string serial);
        bool IsStandardVersionOfProductInstalled();
        bool IsStartVersionOfProductInstalled();
        bool IsTaxmanVersionOfProductInstalled();
        bool IsZuBitActive();
    }
}
