/*
 * Invokes a method chosen by component and method name, either returning its result or
 * asynchronously without one.
 */
namespace Valvavel.Core.Common
{
    public interface IDynamicInvocator
    {
        object DynamicInvoke(string componentName, string methodName, params object[] parameters);
        void DynamicInvokeAsync(string componentName, string methodName, params object[] parameters);
    }
}
