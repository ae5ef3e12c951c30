/*
 * Implements ILicenseManagerInstalledVersion by forwarding every call to one
 * LicenseManagerInstalledVersion object from the license manager library, which is created when
 * the wrapper is constructed. No method adds logic, conversion or checks of its own: arguments go
 * in and results come out unchanged. Code written against the interface can therefore be given
 * another implementation without touching the library type.
 */
using Valvavel.ReleaseEngineering.LicenseManager;
using System.Collections.Generic;

namespace Valvavel.Bootstrapper.UI.Common.ConfigurationManager.Api.Wrapper
{
    public class LicenseManagerInstalledVersionWrapper : ILicenseManagerInstalledVersion
    {
        /// <summary>
        /// Assigned only in the constructor, so every call on one wrapper reaches the same library
        /// object and sees whatever state Initialize left in it.
        /// </summary>
        private LicenseManagerInstalledVersion _licenseManagerInstalledVersion;
        /// <summary>
        /// Constructing the wrapper also constructs the library object, so any failure there
        /// surfaces from this constructor.
        /// </summary>
        public LicenseManagerInstalledVersionWrapper()
        {
            _licenseManagerInstalledVersion = new LicenseManagerInstalledVersion();
        }
        /// <summary>
        /// Both strings pass straight through, so null or empty values get whatever handling the
        /// library gives them and none here.
        /// </summary>
        public void Initialize(string pathToFairUseXml, string fairuseProductId)
        {
            _licenseManagerInstalledVersion.Initialize(pathToFairUseXml, fairuseProductId);
        }

        /// <summary>
        /// This check and each edition check below return the library's answer directly. Nothing is
        /// cached, so every call asks the library again.
        /// </summary>
        public bool IsDeluxeVersionOfProductInstalled()
        {
            return _licenseManagerInstalledVersion.IsDeluxeVersionOfProductInstalled();
        }

        public bool IsDemoVersionOfProductInstalled()
        {
            return _licenseManagerInstalledVersion.IsDemoVersionOfProductInstalled();
        }

        public bool IsPlusVersionOfProductInstalled()
        {
            return _licenseManagerInstalledVersion.IsPlusVersionOfProductInstalled();
        }

        public bool IsMobileVersionOfProductInstalled()
        {
            return _licenseManagerInstalledVersion.IsMobileVersionOfProductInstalled();
        }

        public bool IsHandwerkVersionOfProductInstalled()
        {
            return _licenseManagerInstalledVersion.IsHandwerkVersionOfProductInstalled();
        }
        public bool IsHauptRechnerVersionOfProductInstalled()
        {
            return _licenseManagerInstalledVersion.IsHauptRechnerVersionOfProductInstalled();
        }

        public bool IsHandelVersionOfProductInstalled()
        {
            return _licenseManagerInstalledVersion.IsHandelVersionOfProductInstalled();
        }

        public bool IsEchterBeraterVersionOfProductInstalled()
        {
            return _licenseManagerInstalledVersion.IsEchterBeraterVersionOfProductInstalled();
        }

        public bool IsTaxmanVersionOfProductInstalled()
        {
            return _licenseManagerInstalledVersion.IsTaxmanVersionOfProductInstalled();
        }

        public bool IsQuickBooksVersionOfProductInstalled()
        {
            return _licenseManagerInstalledVersion.IsQuickBooksVersionOfProductInstalled();
        }
        public bool IsNetzVersionOfProductInstalled()
        {
            return _licenseManagerInstalledVersion.IsNetzVersionOfProductInstalled();
        }

        public bool IsRegularVersionOfProductInstalled()
        {
            return _licenseManagerInstalledVersion.IsRegularVersionOfProductInstalled();
        }

        public bool IsHomeBizVersionOfProductInstalled()
        {
            return _licenseManagerInstalledVersion.IsHomeBizVersionOfProductInstalled();
        }

        public bool IsHaushaltsbuchVersionOfProductInstalled()
        {
            return _licenseManagerInstalledVersion.IsHaushaltsbuchVersionOfProductInstalled();
        }

        public bool IsLiteVersionOfProductInstalled()
        {
            return _licenseManagerInstalledVersion.IsLiteVersionOfProductInstalled();
        }

        public bool IsStartVersionOfProductInstalled()
        {
            return _licenseManagerInstalledVersion.IsStartVersionOfProductInstalled();
        }
        public bool IsStandardVersionOfProductInstalled()
        {
            return _licenseManagerInstalledVersion.IsStandardVersionOfProductInstalled();
        }

        /// <summary>
        /// Forwarded like the edition checks, with no extra meaning attached here.
        /// </summary>
        public bool IsZuBitActive()
        {
            return _licenseManagerInstalledVersion.IsZuBitActive();
        }

        /// <summary>
        /// The list reference is handed over as given and the returned object is not converted, so
        /// the caller sees the library's own value type.
        /// </summary>
        public object GetUpdateGuaranteeEndDate(IList<string> fairUseProductCodes)
        {
            return _licenseManagerInstalledVersion.GetUpdateGuaranteeEndDate(fairUseProductCodes);
        }

        public bool IsReseller()
        {
            return _licenseManagerInstalledVersion.IsReseller();
        }

        /// <summary>
        /// The serial is not trimmed, normalized or validated before the library sees it.
        /// </summary>
        public bool IsSerialNumberUsed(string serial)
        {
            return _licenseManagerInstalledVersion.IsSerialNumberUsed(serial);
        }
    }
}
