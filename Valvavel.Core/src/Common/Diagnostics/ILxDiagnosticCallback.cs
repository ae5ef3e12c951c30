/*
 * Declares a lookup that returns an object for a string key.
 */
namespace Valvavel.Core.Common.Diagnostics
{	
    public interface ILxDiagnosticCallback
    {
        object Get(string key);
    }
}
