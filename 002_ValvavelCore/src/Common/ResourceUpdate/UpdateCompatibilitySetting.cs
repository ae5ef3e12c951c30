using System;

namespace Valvavel.Core.Common.ResourceUpdate
{
	/// <summary>
	/// Flags; IgnoreMinor and AcceptHigherVersion can be combined, and Exact (0) means no leeway.
	/// </summary>
	[Flags]
	public enum UpdateCompatibilitySetting
	{
		/// <summary>
		/// Zero, so it is the result when no other flag is set and cannot be tested with HasFlag.
		/// </summary>
		Exact = 0x00,
		/// <summary>
		/// Allows versions that differ only in the minor part to match.
		/// </summary>
		IgnoreMinor = 0x01,
		/// <summary>
		/// Allows a current version above the target to count as acceptable.
		/// </summary>
		AcceptHigherVersion = 0x02,
	}
}
