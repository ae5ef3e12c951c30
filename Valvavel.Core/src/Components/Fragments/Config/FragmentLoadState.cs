/*
 * Load states of a fragment: None, Dependencies, ExtensionPoints and Extensions.
 */
namespace Valvavel.Core.Components.Fragments.Config
{
    public enum FragmentLoadState
    {
        None,
        Dependencies,
        ExtensionPoints,
        Extensions

    }
}
