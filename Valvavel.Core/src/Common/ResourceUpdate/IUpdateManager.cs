/*
 * Declares bringing a resource from its current version to a target version, using steps from an
 * IUpdateProcedureProvider under UpdateCompatibilitySetting flags.
 */
using System;

namespace Valvavel.Core.Common.ResourceUpdate
{
	public interface IUpdateManager
	{
		void EnsureVersion(IUpdateProcedureProvider scriptProvider, ResourceVersion currentVersion, ResourceVersion targetVersion, UpdateCompatibilitySetting compatibilitySetting);
		/// <summary>
		/// Same, but also reports progress through the given handler.
		/// </summary>
		void EnsureVersion(IUpdateProcedureProvider scriptProvider, ResourceVersion currentVersion, ResourceVersion targetVersion, UpdateCompatibilitySetting compatibilitySetting, EventHandler<UpdateProgressEventArgs> progressHandler);
	}
}
