/*
 * Pairs an error message with the ScoutType of a detected problem.
 */
using Valvavel.Bootstrapper.UI.Common.ConfigurationManager;

namespace Valvavel.Bootstrapper.UI.Common
{
    public struct ScoutProblem
    {
        public string ErrorMessage { get; set; }

        public ScoutType ScoutType { get; set; }
    }
}
