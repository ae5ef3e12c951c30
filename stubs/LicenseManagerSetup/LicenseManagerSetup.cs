// Stand-in for the licence-key validation of the setup's licence manager (LicenseManagerSetup).
// The key algorithm is not part of this source tree and is not made here: this stand-in refuses
// every key, reports no product id and saves no key, so every licence check stays in force.
using System.Collections.Generic;

namespace Valvavel.ReleaseEngineering.LicenseManager
{
	public class LicenseManagerSetup : LicenseManagerBase
	{
		public void Initialize()
		{
			Initialized = true;
		}

		/// <summary>Refuses every key for every product code.</summary>
		public bool ValidateLicenseKey( string licenseKey, IList<string> productCodes )
		{
			return false;
		}

		/// <summary>No licence module is present, so no product id can be reported.</summary>
		public string GetProductId()
		{
			throw new LicenseManagerException( "no fairuse product id: licence validation is not available" );
		}

		/// <summary>A key is saved only after it validates, which none does here.</summary>
		public void SaveLicenseKey( string licenseKey, string pathToFairUseXml )
		{
			if ( string.IsNullOrEmpty( licenseKey ) )
			{
				throw new LicenseManagerException( "no licence key given" );
			}
			throw new LicenseManagerException( "licence key refused, not saved to " + pathToFairUseXml );
		}
	}
}
