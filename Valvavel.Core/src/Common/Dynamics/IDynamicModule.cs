/*
 * Exposes an assembly paired with a Reflection.Emit ModuleBuilder.
 */
using System.Reflection;
using System.Reflection.Emit;


namespace Valvavel.Core.Common.Dynamics
{
    public interface IDynamicModule
    {
        Assembly Assembly { get; }
        ModuleBuilder Builder { get; }
    }
}
