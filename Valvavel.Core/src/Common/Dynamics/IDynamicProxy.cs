/*
 * Reports whether an object is a proxy, its target and its InvocationDelegate handler.
 */
namespace Valvavel.Core.Common.Dynamics
{
    public interface IDynamicProxy
    {
        bool IsProxy { get; }
        object Target { get; }
        InvocationDelegate Handler { get; }
    }
}
