/*
 * Answers licensing questions about the installed product through the FairUse component.
 * Initialize must run first: it starts the module with the key from GetStartModuleKey, sets the
 * product id and XML path, and then sets Initialized. The serial-number and guarantee methods
 * check Initialized before doing anything else. They look up serial-number records per product
 * code, mostly through GetSerialNumberInfoListForProductCode, and read the record fields
 * dynamically at run time. The edition and option checks each query one FairUse option and do not
 * check Initialized.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Valvavel.ReleaseEngineering.LicenseManager
{
	public class LicenseManagerInstalledVersion : LicenseManagerBase
	{
		/// <summary>
		/// Any failure from the two setup calls is wrapped in LicenseManagerException, with the
		/// cause kept as the inner exception. Initialized is set only after both calls succeed, so
		/// after a failure the guarded methods keep throwing.
		/// </summary>
		public void Initialize( string pathToFairUseXml, string fairuseProductId )
		{
			try
			{
				FairUse.StartModule( GetStartModuleKey() );
				FairUse.SetEnvironment( fairuseProductId, pathToFairUseXml );
			}
			catch ( Exception ex )
			{
				throw new LicenseManagerException( "failed to initialize fairuse properties", ex );
			}
			Initialized = true;
		}

		/// <summary>
		/// Returns false as soon as one found record has UpdateGuaranteeModel equal to false, and
		/// true otherwise. Codes without a record are skipped. If none of the codes has a record,
		/// the list lookup throws instead of returning. Example: with codes A and B, where only B
		/// has a record and its flag is true, the result is true.
		/// </summary>
		public bool IsSerialNumberInUpdateGuaranteeModel( IList<string> fairUseProductCodes )
		{
			if ( !Initialized )
			{
				throw new LicenseManagerException( "LicenseManagerInstalledVersion was not initialized" );
			}

			if ( fairUseProductCodes == null )
			{
				throw new LicenseManagerException( "fairUseProductCodes must not be null" );
			}

			// An empty list is rejected here with its own message. Without this check, the list
			// lookup would still throw, but with its not-found error.
			if ( !fairUseProductCodes.Any() )
			{
				throw new LicenseManagerException( "fairUseProductCodes must not be empty" );
			}

			foreach ( dynamic serialNumberInfo in GetSerialNumberInfoListForProductCode( fairUseProductCodes ) )
			{
				if ( serialNumberInfo == null )
				{
					throw new LicenseManagerException( "SerialNumberInfo is null" );
				}
				if ( serialNumberInfo.UpdateGuaranteeModel == false )
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Returns the latest end date across all records found for the codes, as a boxed DateTime.
		/// It returns null as soon as any record is outside the guarantee model or still has no end
		/// date.
		/// </summary>
		public object GetUpdateGuaranteeEndDate( IList<string> fairUseProductCodes )
		{
			if ( !Initialized )
			{
				throw new LicenseManagerException( "LicenseManagerInstalledVersion was not initialized" );
			}

			if ( fairUseProductCodes == null )
			{
				throw new LicenseManagerException( "fairUseProductCodes must not be null" );
			}

			List<DateTime> guarantyEndDates = new List<DateTime>();
			foreach ( dynamic serialNumberInfo in GetSerialNumberInfoListForProductCode( fairUseProductCodes ) )
			{
				if ( serialNumberInfo == null )
				{
					throw new LicenseManagerException( "SerialNumberInfo is null" );
				}
				if ( serialNumberInfo.UpdateGuaranteeModel == false )
				{
					return null;
				}
				// A missing end date is written back onto the record itself as the installation
				// date plus 365 days, so the record keeps that value after this call. Example:
				// installation on day D gives an end date of D + 365.
				if ( serialNumberInfo.GuaranteeEndDate == null )
				{
					serialNumberInfo.GuaranteeEndDate = serialNumberInfo.InstallationDate.AddDays( 365 );
				}

				DateTime? enddate = (DateTime?)serialNumberInfo.GuaranteeEndDate;
				if ( enddate.HasValue == false )
				{
					return null;
				}
				guarantyEndDates.Add( enddate.Value );
			}
			// Max picks the latest date. Example: records ending at day 100 and day 400 give day
			// 400.
			if ( guarantyEndDates.Any() )
			{
				return guarantyEndDates.Max();
			}
			return null;
		}


		/// <summary>
		/// Returns the first non-null record in list order and stops there, so codes after it are
		/// never queried.
		/// </summary>
		public object GetSerialNumberInfoForProductCode( IList<string> fairUseProductCodes )
		{
			if ( !Initialized )
			{
				throw new LicenseManagerException( "LicenseManagerInstalledVersion was not initialized" );
			}

			if ( fairUseProductCodes == null )
			{
				throw new LicenseManagerException( "fairUseProductCodes must not be null" );
			}

			dynamic serialNumberInfo = null;
			bool foundInInstalledVersion = false;
			foreach ( string productCode in fairUseProductCodes )
			{
				// An ArgumentException from the lookup counts as no record for that code, and the
				// loop moves on. Other exceptions propagate to the caller.
				try
				{
					serialNumberInfo = FairUse.GetSerialNrInfoForProductCode( productCode );
					if ( serialNumberInfo != null )
					{
						foundInInstalledVersion = true;
						break;
					}
				}
				catch ( ArgumentException )
				{
				}
			}

			// This is also reached for an empty list, so empty input throws rather than returning
			// null.
			if ( !foundInInstalledVersion )
			{
				throw new LicenseManagerException( "ProductCode not found in installed Version" );
			}

			return serialNumberInfo;
		}

		/// <summary>
		/// Unlike the single-record lookup, this queries every code and keeps each non-null record
		/// in list order. Duplicate codes therefore yield duplicate entries. When the method
		/// returns, the list holds at least one record.
		/// </summary>
		public IList<object> GetSerialNumberInfoListForProductCode( IList<string> fairUseProductCodes )
		{
			List<object> serialNumberInfoList = new List<object>();
			if ( !Initialized )
			{
				throw new LicenseManagerException( "LicenseManagerInstalledVersion was not initialized" );
			}

			if ( fairUseProductCodes == null )
			{
				throw new LicenseManagerException( "fairUseProductCodes must not be null" );
			}

			dynamic serialNumberInfo = null;
			bool foundInInstalledVersion = false;
			foreach ( string productCode in fairUseProductCodes )
			{
				// As in the single lookup, an ArgumentException means no record for this code.
				// Only a non-null result sets the found flag.
				try
				{
					serialNumberInfo = FairUse.GetSerialNrInfoForProductCode( productCode );
					if ( serialNumberInfo != null )
					{
						foundInInstalledVersion = true;
						serialNumberInfoList.Add( serialNumberInfo );
					}
				}
				catch ( ArgumentException )
				{
				}
			}

			if ( !foundInInstalledVersion )
			{
				throw new LicenseManagerException( "ProductCode not found in installed Version" );
			}

			return serialNumberInfoList;
		}


		/// <summary>
		/// A null or empty serial gives false before the list is fetched. The check is a
		/// case-insensitive substring search in the single string holding all serials. A serial
		/// therefore matches if it appears anywhere in that text, including inside a longer entry.
		/// </summary>
		public bool IsSerialNumberUsed( string serial )
		{
			if ( string.IsNullOrEmpty( serial ) )
				return false;

			return ( (string)FairUse.GetAllSerialNrList() ).ToUpperInvariant().Contains( serial.ToUpperInvariant() );
		}

		/// <summary>
		/// This check is inverted compared to the others: it returns true when the option query
		/// returns zero, and false for any nonzero result.
		/// </summary>
		public bool IsDemoVersionOfProductInstalled()
		{
			if ( FairUse.IsOption( "NichtDemo" ) != 0 )
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Each check from here on maps any nonzero option result to true and zero to false, and
		/// none of them checks Initialized.
		/// </summary>
		public bool IsPlusVersionOfProductInstalled()
		{
			if ( FairUse.IsOption( "Plus" ) != 0 )
			{
				return true;
			}
			return false;
		}

		public bool IsQuickBooksVersionOfProductInstalled()
		{
			if ( FairUse.IsOption( "Quickbooks" ) != 0 )
			{
				return true;
			}
			return false;
		}

		public bool IsStandardVersionOfProductInstalled()
		{
			if ( FairUse.IsOption( "Standard" ) != 0 )
			{
				return true;
			}
			return false;
		}

		[SuppressMessage( "Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Zu" )]
		[SuppressMessage( "Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Zu" )]
		public bool IsZuBitActive()
		{
			if ( FairUse.IsOption( "ZwischenUpdate" ) != 0 )
			{
				return true;
			}
			return false;
		}

		public bool IsReseller()
		{
			if ( FairUse.IsOption( "reseller" ) != 0 )
			{
				return true;
			}
			return false;
		}

		[SuppressMessage( "Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Haushaltsbuch" )]
		public bool IsHaushaltsbuchVersionOfProductInstalled()
		{
			if ( FairUse.IsOption( "Haushaltsbuch" ) != 0 )
			{
				return true;
			}
			return false;
		}

		[SuppressMessage( "Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Lite" )]
		public bool IsLiteVersionOfProductInstalled()
		{
			if ( FairUse.IsOption( "Lite" ) != 0 )
			{
				return true;
			}
			return false;
		}

		public bool IsHomeBizVersionOfProductInstalled()
		{
			if ( FairUse.IsOption( "HomeBiz" ) != 0 )
			{
				return true;
			}
			return false;
		}

		public bool IsRegularVersionOfProductInstalled()
		{
			if ( FairUse.IsOption( "Regular" ) != 0 )
			{
				return true;
			}
			return false;
		}

		public bool IsDeluxeVersionOfProductInstalled()
		{
			if ( FairUse.IsOption( "Deluxe" ) != 0 )
			{
				return true;
			}
			return false;
		}

		public bool IsStartVersionOfProductInstalled()
		{
			if ( FairUse.IsOption( "Start" ) != 0 )
			{
				return true;
			}
			return false;
		}

		[SuppressMessage( "Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Netz" )]
		public bool IsNetzVersionOfProductInstalled()
		{
			if ( FairUse.IsOption( "Netz" ) != 0 )
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// This method and IsHauptRechnerVersionOfProductInstalled query different option names, so
		/// each can be true independently of the other.
		/// </summary>
		public bool IsMobileVersionOfProductInstalled()
		{
			if ( FairUse.IsOption( "PackGoNebenrechner" ) != 0 )
			{
				return true;
			}
			return false;
		}

		[SuppressMessage( "Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Haupt" )]
		[SuppressMessage( "Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Rechner" )]
		public bool IsHauptRechnerVersionOfProductInstalled()
		{
			if ( FairUse.IsOption( "PackGoHauptrechner" ) != 0 )
			{
				return true;
			}
			return false;
		}

		[SuppressMessage( "Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Handwerk" )]
		public bool IsHandwerkVersionOfProductInstalled()
		{
			if ( FairUse.IsOption( "Handwerk" ) != 0 )
			{
				return true;
			}
			return false;
		}

		[SuppressMessage( "Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Handel" )]
		public bool IsHandelVersionOfProductInstalled()
		{
			if ( FairUse.IsOption( "Handel" ) != 0 )
			{
				return true;
			}
			return false;
		}

		[SuppressMessage( "Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Echter" )]
		[SuppressMessage( "Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Berater" )]
		public bool IsEchterBeraterVersionOfProductInstalled()
		{
			if ( FairUse.IsOption( "EchterBerater" ) != 0 )
			{
				return true;
			}
			return false;
		}

		[SuppressMessage( "Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Taxman" )]
		public bool IsTaxmanVersionOfProductInstalled()
		{
			if ( FairUse.IsOption( "Taxman" ) != 0 )
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the same string that IsSerialNumberUsed searches.
		/// </summary>
		[SuppressMessage( "Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate" )]
		public string GetAllSerialNumberList()
		{
			return FairUse.GetAllSerialNrList();
		}
	}
}
