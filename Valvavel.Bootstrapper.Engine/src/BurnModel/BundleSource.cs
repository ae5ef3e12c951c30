namespace Valvavel.Bootstrapper.Engine.BurnModel
{
    /// <summary>
    /// Named by BurnManifest; the manifest carries no element for it, so it holds nothing.
    /// </summary>
    public class BundleSource
    {
    }
}
