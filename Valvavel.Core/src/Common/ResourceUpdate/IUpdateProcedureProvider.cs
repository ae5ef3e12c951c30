/*
 * Declares listing the update scripts between two resource versions under the given compatibility
 * flags.
 */
using System.Collections.Generic;

namespace Valvavel.Core.Common.ResourceUpdate
{
	public interface IUpdateProcedureProvider
	{
		ICollection<UpdateScriptInfo> GetUpdateScriptInfos(ResourceVersion currentVersion, ResourceVersion targetVersion, UpdateCompatibilitySetting compatibilitySetting);
	}
}
