/*
 * Lets a dependency description test whether it matches another one given as a reference.
 */
namespace Valvavel.Core.Components.Fragments.Config
{
    public interface IDependencyInfo
    {
        bool MatchesReference(IDependencyInfo refSpec);
    }
}
