/*
 * Wraps the license manager library for the installer UI: it validates license keys against the
 * product codes from the bootstrapper configuration, saves keys, searches for usable serial
 * numbers and queries an installed version's license state. Each public method creates a fresh
 * LicenseManagerSetup or license manager object per call. For installed-version queries it calls
 * Initialize with a path and product id before any query. Product codes come from
 * GetProductCodesForVersion, which reads BootstrapperConfiguration.Instance. Several methods log
 * exceptions and turn them into fixed fallback results instead of rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Valvavel.Bootstrapper.Engine;
using Valvavel.Bootstrapper.UI.Common.ConfigurationManager.Api.Wrapper;
using Valvavel.Bootstrapper.UI.Common.ConfigurationManager.Utilities;
using Valvavel.ReleaseEngineering.LicenseManager;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Valvavel.Bootstrapper.UI.Common.ConfigurationManager
{
    /// <summary>
    /// Outcome of a serial number search. When NewSerialNumberFound is false, SerialNumber and
    /// MaterialNumber are null.
    /// </summary>
    public struct NewSerialNumberDetectionResult
    {
        public bool NewSerialNumberFound { get; set; }
        public string SerialNumber { get; set; }
        public string MaterialNumber { get; set; }
    }

    public static class LicenseHandler
    {
        private static ILicenseManagerInstalledVersion _licenseManagerInstalledVersion;

        /// <summary>
        /// A key counts as valid when it validates against the product codes fetched for the
        /// running bundle's minor version, read from WixBundleVersion.
        /// </summary>
        public static bool IsLicenseValid(string license)
        {
            LicenseManagerSetup licenseManagerSetup = new LicenseManagerSetup();
            IList<string> productCodes = GetProductCodesForCurrentVersion();

            return licenseManagerSetup.ValidateLicenseKey(license, productCodes);
        }

        /// <summary>
        /// Validates against exactly the one given product code, without consulting the configured
        /// list.
        /// </summary>
        public static bool LicenseMatchesProductCode(string license, string productCode)
        {
            LicenseManagerSetup licenseManagerSetup = new LicenseManagerSetup();
            
            return licenseManagerSetup.ValidateLicenseKey(license, new List<string>() { productCode });
        }

        /// <summary>
        /// Initializes an installed-version license manager with licensePath and productId and asks
        /// whether the key is already used there. A LicenseManagerException is reported as not in
        /// use. Any other exception is logged and reported as in use.
        /// </summary>
        public static bool IsLicenseAlreadyInUse(string license, string licensePath, string productId)
        {
            try
            {
                LicenseManagerInstalledVersion licenseManagerInstalledVersion = new LicenseManagerInstalledVersion();

                licenseManagerInstalledVersion.Initialize(licensePath, productId);

                return licenseManagerInstalledVersion.IsSerialNumberUsed(license);
            }
            catch (LicenseManagerException)
            {
                return false;
            }
            catch (Exception ex)
            {
                InstallationEngine.Log(LogLevel.Error, "Error during checking if license is already in use. Therefore license will be treated as already in use. " +
                                                            ex.Message);
                return true;
            }
        }

        internal static void SetLicenseManagerInstalledVersionForTest(ILicenseManagerInstalledVersion component)
        {
            _licenseManagerInstalledVersion = component;
        }

        /// <summary>
        /// Reads every serial number recorded for this setup's product id from the
        /// installed-version data at fairuseXmlPath and searches them. Example: a stored list
        /// "A;B;;C" yields the candidate order C, B, A, because empty entries are dropped and the
        /// order is reversed; the first serial that qualifies wins.
        /// </summary>
        public static NewSerialNumberDetectionResult DetectUpdate20(string fairuseXmlPath)
        {
            LicenseManagerSetup licenseManagerSetup = new LicenseManagerSetup();
            licenseManagerSetup.Initialize();

            var productId = licenseManagerSetup.GetProductId();

            LicenseManagerInstalledVersion licenseManagerInstalledVersion = new LicenseManagerInstalledVersion();

            licenseManagerInstalledVersion.Initialize(fairuseXmlPath, productId);

            var serials = licenseManagerInstalledVersion.GetAllSerialNumberList().Split(new [] { ';' }, StringSplitOptions.RemoveEmptyEntries).Reverse();

            return Detect(licenseManagerSetup, serials);
        }

        /// <summary>
        /// Same search as DetectUpdate20, but the caller supplies the candidate serials, which are
        /// tried in the given order.
        /// </summary>
        public static NewSerialNumberDetectionResult DetectNewFairuseFiles(IEnumerable<string> serials)
        {
            LicenseManagerSetup licenseManagerSetup = new LicenseManagerSetup();
            licenseManagerSetup.Initialize();
            return Detect(licenseManagerSetup, serials);
        }

        /// <summary>
        /// Returns the first serial that validates against the current version's product codes and
        /// whose material number can be obtained. If MaterialNumberHelper throws for a valid
        /// serial, the error is logged and the search continues with the next serial. If no serial
        /// qualifies, including when the sequence is empty, the result reports nothing found.
        /// </summary>
        private static NewSerialNumberDetectionResult Detect(LicenseManagerSetup licenseManagerSetup, IEnumerable<string> serials)
        {
	        // Fetched once before the loop, so every candidate is checked against the same list.
	        IList<string> productCodes = GetProductCodesForCurrentVersion();

            foreach (var serial in serials)
            {
                if (licenseManagerSetup.ValidateLicenseKey(serial, productCodes))
                {
	                try
	                {
		                var result = new NewSerialNumberDetectionResult
		                {
			                NewSerialNumberFound = true,
			                SerialNumber = serial,
			                MaterialNumber = MaterialNumberHelper.GetMaterialNumber(serial)
		                };
		                return result;
	                }
	                catch (Exception ex)
	                {
		                InstallationEngine.Log(LogLevel.Standard, "Error while getting material number from list of product codes defined in the configuration file");
		                InstallationEngine.Log(LogLevel.Standard, ex.Message);
		                // no return here
	                }
                }
            }

            return new NewSerialNumberDetectionResult
            {
                NewSerialNumberFound = false,
                SerialNumber = null
            };
        }

        /// <summary>
        /// Validates against the codes from GetProductCodesForJEV, which are fetched with minor
        /// version 0 instead of the bundle's minor version.
        /// </summary>
        public static bool WasLicenseValidAtEndOfYear(string license)
        {
            LicenseManagerSetup licenseManagerSetup = new LicenseManagerSetup();
            IList<string> productCodes = GetProductCodesForJEV();

            return licenseManagerSetup.ValidateLicenseKey(license, productCodes);
        }

        public static void SaveLicense(string license, string path)
        {
            LicenseManagerSetup licenseManagerSetup = new LicenseManagerSetup();

            licenseManagerSetup.SaveLicenseKey(license, path);
        }

        /// <summary>
        /// Supplies a new wrapper around the installed-version license manager to the private
        /// overload. If anything throws here, for example the wrapper's constructor, the exception
        /// is logged and a LicenseBits built from seventeen null arguments is returned.
        /// </summary>
        public static LicenseBits GetInstalledVersionLicenseBits(string path, string id)
        {
            try
            {
                return GetInstalledVersionLicenseBits(new LicenseManagerInstalledVersionWrapper(), path, id);
            }
            catch (Exception e)
            {
                InstallationEngine.Log(LogLevel.Standard, "Exception when initializing license bits: " + e);
                if (e.InnerException != null)
                {
                    InstallationEngine.Log(LogLevel.Standard, "Inner Exception: " + e.InnerException);
                    InstallationEngine.Log(LogLevel.Standard, "Stack: " + e.StackTrace);
                }
                
                return new LicenseBits(null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null);
            }
        }

        /// <summary>
        /// Initializes the given manager with path and id, then asks it for each of the seventeen
        /// edition flags. Any exception is logged and yields the same all-null LicenseBits as the
        /// public overload.
        /// </summary>
        private static LicenseBits GetInstalledVersionLicenseBits(ILicenseManagerInstalledVersion licenseManagerInstalledVersion, string path, string id)
		{
            InstallationEngine.Log(LogLevel.Standard, "Try to get installed version license bits");

			try
			{
                var fairuseFolder = Path.Combine(path, "fairuse.xml");
                InstallationEngine.Log(LogLevel.Standard, "Check if fairuse-file exists at path = " + fairuseFolder);
                // A missing fairuse.xml is only logged; the manager is still initialized and
                // queried.
                if(!File.Exists(fairuseFolder))
                {
                    InstallationEngine.Log(LogLevel.Standard, "Fairuse-file or -directory not found.");
                }

                InstallationEngine.Log(LogLevel.Standard, "Create license manager object a");

                var manager = licenseManagerInstalledVersion;
                InstallationEngine.Log(LogLevel.Standard, "initialize licensemanager - path = " + path + ", id = " + id);
				manager.Initialize(path, id);

				// The arguments are positional, so their order must match the LicenseBits
				// constructor's parameter order.
				var result = new LicenseBits(manager.IsDemoVersionOfProductInstalled(),
					manager.IsPlusVersionOfProductInstalled(),
                    manager.IsMobileVersionOfProductInstalled(),
                    manager.IsHandwerkVersionOfProductInstalled(),
                    manager.IsHauptRechnerVersionOfProductInstalled(),
                    manager.IsHandelVersionOfProductInstalled(),
                    manager.IsEchterBeraterVersionOfProductInstalled(),
                    manager.IsTaxmanVersionOfProductInstalled(),
                    manager.IsQuickBooksVersionOfProductInstalled(),
                    manager.IsNetzVersionOfProductInstalled(),
                    manager.IsRegularVersionOfProductInstalled(),
                    manager.IsDeluxeVersionOfProductInstalled(),
                    manager.IsHomeBizVersionOfProductInstalled(),
                    manager.IsHaushaltsbuchVersionOfProductInstalled(),
                    manager.IsLiteVersionOfProductInstalled(),
                    manager.IsStartVersionOfProductInstalled(),
                    manager.IsStandardVersionOfProductInstalled());

				// Only the first seven of the seventeen flags are logged.
				InstallationEngine.Log(LogLevel.Standard, string.Format(CultureInfo.CurrentCulture, "installed version bits demo = {0}, plus = {1}, mobile = {2}, handwerk = {3}, hauptrechner = {4}, handel= {5}, echterberater = {6}", 
					result.Demo, result.Plus, result.Mobile, result.Handwerk, result.HauptRechner, result.Handel, result.EchterBerater));

				return result;
			}
			catch (Exception e)
			{
                InstallationEngine.Log(LogLevel.Standard, "Exception when initializing license bits: " + e);
				if (e.InnerException != null)
				{
					InstallationEngine.Log(LogLevel.Standard, "Inner Exception: " + e.InnerException);
					InstallationEngine.Log(LogLevel.Standard, "Stack: " + e.StackTrace);
				}

				return new LicenseBits(null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null);
			}

        }

	    /// <summary>
	    /// Returns true when the update guarantee end date is less than 30 days after today, which
	    /// also holds for dates already past. Example: an end date 10 days ahead gives 10 &lt; 30,
	    /// so true; 45 days ahead gives false. A null end date returns false. Any exception also
	    /// returns false, including the cast failing when the returned object is not a boxed
	    /// DateTime.
	    /// </summary>
	    public static bool IsUpdateGuaranteeDueToExpire(string path, string id)
	    {
		    try
		    {
			    InstallationEngine.Log(LogLevel.Standard, "try to get update guarantee end time");
			    var updateGuaranteeDateTime = GetUpdateGuaranteeEndTime(path, id);
			    InstallationEngine.Log(LogLevel.Debug, "after call to getupdateguaranteeendtime");
			    if (updateGuaranteeDateTime != null)
			    {
				    InstallationEngine.Log(LogLevel.Debug, "end time not null - "+ updateGuaranteeDateTime);
				    var updateGuarantee = (DateTime) updateGuaranteeDateTime;
				    InstallationEngine.Log(LogLevel.Standard, "update guarantee end time evaluates to " + updateGuarantee);
				    // .Days truncates, so the logged count can be one less than the full
				    // difference when the end time has a time-of-day part.
				    InstallationEngine.Log(LogLevel.Standard, "update guarantee expires in " + (updateGuarantee - DateTime.Today).Days + " days");
				    return updateGuarantee - DateTime.Today < TimeSpan.FromDays(30);
			    }

			    InstallationEngine.Log(LogLevel.Standard, "update guarantee end time is null");
			    return false;
		    }
		    catch (Exception e)
		    {
			    InstallationEngine.Log(LogLevel.Error, "exception when determining update gurantee end time: "+e.Message);
			    InstallationEngine.Log(LogLevel.Error, "inner exception: " + e.InnerException);
			    InstallationEngine.Log(LogLevel.Error, "stack: " + e.StackTrace);
			    return false;
		    }
	    }

		/// <summary>
		/// Initializes a new manager with path and id, then asks it for the end date relative to
		/// the current version's product codes. The result is returned as an object, so callers
		/// must check for null and unbox it. Exceptions are not caught here and reach the caller.
		/// </summary>
		public static object GetUpdateGuaranteeEndTime(string path, string id)
		{
            InstallationEngine.Log(LogLevel.Standard, "Create license manager object b");
            LicenseManagerInstalledVersion manager = new LicenseManagerInstalledVersion();
            InstallationEngine.Log(LogLevel.Standard, "initialize licensemanager - path = " + path + ", id = " + id);
			manager.Initialize(path, id);
            InstallationEngine.Log(LogLevel.Standard, "get allowed product codes from config");
			IList<string> productCodes = GetProductCodesForCurrentVersion();
            InstallationEngine.Log(LogLevel.Standard, "allowed product codes found - number = "+productCodes.Count);
			InstallationEngine.Log(LogLevel.Standard, "call getupdateguaranteeendtime");
			return manager.GetUpdateGuaranteeEndDate(productCodes);
        }

	    /// <summary>
	    /// Follows the same initialize-then-query order as the other installed-version queries.
	    /// Exceptions are not caught and reach the caller.
	    /// </summary>
	    public static bool IsReseller(string path, string id)
	    {
		    InstallationEngine.Log(LogLevel.Debug, "Create license manager object c");
		    LicenseManagerInstalledVersion manager = new LicenseManagerInstalledVersion();
            InstallationEngine.Log(LogLevel.Debug, "initialize licensemanager - path = " + path + ", id = " + id);
			manager.Initialize(path, id);
		    var result =  manager.IsReseller();
		    InstallationEngine.Log(LogLevel.Debug, "check if reseller: "+result);
		    return result;
	    }


        /// <summary>
        /// Check if the serial number is in the update guarantee model.
        /// </summary>
        /// <returns>True if it is</returns>
	    public static bool IsSerialNumberInUpdateGuaranteeModel(string path, string id)
	    {
		    // Exceptions from Initialize or from the query are not caught here and reach the
		    // caller.
		    InstallationEngine.Log(LogLevel.Standard, "Check if Serial Number is in update guarantee model");

			LicenseManagerInstalledVersion manager = new LicenseManagerInstalledVersion();
            manager.Initialize(path, id);

            InstallationEngine.Log(LogLevel.Standard, "Initialized licensemanager - path = " + path + ", id = " + id);
            InstallationEngine.Log(LogLevel.Standard, "Get allowed product codes from config");
            IList<string> productCodes = GetProductCodesForCurrentVersion();
            InstallationEngine.Log(LogLevel.Standard, "Allowed product codes found - number = "+productCodes.Count);

			bool result = manager.IsSerialNumberInUpdateGuaranteeModel(productCodes);

            InstallationEngine.Log(LogLevel.Standard, "IsSerialNumberInUpdateGuaranteeModel returned " + result);
			return result;
        }
		
        internal static IList<string> GetProductCodesForCurrentVersion()
        {
            int minorVersion = System.Version.Parse(InstallationEngine.GetVariable("WixBundleVersion").ToString()).Minor;
            return GetProductCodesForVersion(minorVersion);
        }

        private static IList<string> GetProductCodesForJEV()
        {
            return GetProductCodesForVersion(0);
        }
        
        /// <summary>
        /// Collects the ProductCode of every configured ProductCodeTag, in configuration order,
        /// into a new list, so callers can change the result without touching the configuration.
        /// </summary>
        private static IList<string> GetProductCodesForVersion(int minor)
        {
            var productCodes = new List<string>();
            var allTags = BootstrapperConfiguration.Instance.AllowedProductCodes;
            productCodes.AddRange((from ProductCodeTag tag in allTags select tag.ProductCode));
	        return productCodes;
        }
    }
}
