namespace Valvavel.Bootstrapper.UI.Common
{
    /// <summary>
    /// Value of the SINGLEPLACE variable: single place (one workstation) or multi place mode.
    /// </summary>
    public enum SinglePlace
    {
        Disabled = 0,
        Enabled = 1
    }
}
