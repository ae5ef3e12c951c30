using System;

namespace Valvavel.ReleaseEngineering.LicenseManager
{
	/// <summary>
	/// Raised by the licence managers; the original failure is kept as inner exception.
	/// </summary>
	[Serializable]
	public class LicenseManagerException : Exception
	{
		public LicenseManagerException( string message )
			: base( message )
		{
		}

		public LicenseManagerException( string message, Exception innerException )
			: base( message, innerException )
		{
		}
	}
}
