// ReSharper disable once CheckNamespace
namespace Valvavel.Bootstrapper.UI.Common.ConfigurationManager
{
    /// <summary>
    /// Mutable value type passed to HardwareCheckItem.IsCheckOkay; each copy is independent, and
    /// every property defaults to 0.
    /// </summary>
    public struct SystemSettings
    {
        public int TotalRam { get; set; }

        public int ScreenResolutionX { get; set; }

        public int ScreenResolutionY { get; set; }

        public int ColorDepth { get; set; }
    }
}
