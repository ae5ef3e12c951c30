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
		/// <summary>
		/// Only the major part decides whether the current version already meets the target.
		/// </summary>
		OnlyConsiderMajor = 0x04,
		/// <summary>
		/// An update step whose target is at or above the requested target may be used.
		/// </summary>
		UseMajorVersionBackwardCompatibility = 0x08,
		/// <summary>
		/// An update step counts when its target has the requested major, whatever its minor, build and revision.
		/// </summary>
		UseRevisionBackwardCompatibility = 0x10,
	}
}
