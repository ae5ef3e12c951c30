namespace Valvavel.Bootstrapper.UI.Common
{
    /// <summary>
    /// Numeric yes/no value as the installer variables store it.
    /// </summary>
    public enum YesNo
    {
        No = 0,
        Yes = 1
    }
}
