/*
 * Three levels whose numeric values rise from NoProblem to Error.
 */
namespace Valvavel.Bootstrapper.UI.Common
{
    public enum CheckState
    {
        NoProblem = 0,
        Warning = 1,
        Error = 2
    }
}
