/*
 * Declares a named value that can be read and changed, and reports whether it was found and
 * whether it was modified.
 */
namespace Valvavel.Bootstrapper.UI.Tallatix
{
    public interface IRememberProperty
    {
        string Name { get; }
        object Value { get; set; }
        bool Found { get; }
        bool Modified { get; set; }
    }
}
