using System.Collections.Generic;
using Valvavel.Bootstrapper.Engine;

namespace Valvavel.Bootstrapper.UI.Common
{
    /// <summary>
    /// What the pages read besides the settings: the engine, the string resources (content.xml)
    /// and whether an update of the bundle was detected.
    /// </summary>
    public class InstallationModel
    {
        private readonly InstallationEngine _installationEngine;
        private readonly Dictionary<string, string> _stringResource;

        public InstallationModel(InstallationEngine installationEngine, Settings settings)
        {
            _installationEngine = installationEngine;
            _stringResource = new XmlParser(settings).LoadStringResourceDictionary();
        }

        public InstallationEngine InstallationEngine => _installationEngine;

        public Dictionary<string, string> StringResource => _stringResource;

        /// <summary>
        /// Update when the engine detected an older version of this bundle that it updates.
        /// </summary>
        public UpdateState UpdateState => _installationEngine.InstallationMode == InstallationMode.Update ? UpdateState.Update : UpdateState.Current;
    }
}
