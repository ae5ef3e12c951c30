namespace Valvavel.Core.Components.Fragments
{
    /// <summary>
    /// A loaded assembly, whatever scheme loaded it; the <see cref="ITypeLoader"/> that made it knows its kind.
    /// </summary>
    public interface IAssemblyReference
    {
    }
}
