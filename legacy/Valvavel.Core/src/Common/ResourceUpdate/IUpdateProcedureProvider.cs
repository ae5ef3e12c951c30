using System;
using System.Collections.Generic;

namespace Valvavel.Core.Common.ResourceUpdate {
    /// <summary>
    /// Der Update Procedure Provider kann für einen bestimmten Versions-Übergang
    /// die Update Procedure ermitteln.
    /// </summary>
    public interface IUpdateProcedureProvider {
        /// <summary>
        /// Holt die Informationen über die die Scripts erreichbar sind, um
        /// einen Update durchzuführen. Wirft ggf. eine Exception, falls kein Update
        /// durchgeführt werden kann. 
        /// </summary>
        /// <param name="currentVersion"></param>
        /// <param name="targetVersion"></param>
        /// <param name="compatibilitySetting"></param>
        /// <returns></returns>
        ICollection<UpdateScriptInfo> GetUpdateScriptInfos(ResourceVersion currentVersion, ResourceVersion targetVersion, UpdateCompatibilitySetting compatibilitySetting);
    }
}
