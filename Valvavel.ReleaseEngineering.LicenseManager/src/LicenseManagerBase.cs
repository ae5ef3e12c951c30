using LXFAIRUSELib;

namespace Valvavel.ReleaseEngineering.LicenseManager
{
	/// <summary>
	/// Holds the fairuse module the licence managers query and whether Initialize succeeded.
	/// </summary>
	public abstract class LicenseManagerBase
	{
		protected IFairUse7 FairUse { get; } = new FairUse();

		protected bool Initialized { get; set; }

		/// <summary>
		/// The fairuse module's start-module key is not part of this source tree and none is made
		/// here, so the module refuses to start and Initialize fails.
		/// </summary>
		protected static string GetStartModuleKey()
		{
			return string.Empty;
		}
	}
}
