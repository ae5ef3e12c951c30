/*
 * Handler signature taking a MethodInfo and an argument array and returning an object.
 */
using System.Reflection;

namespace Valvavel.Core.Common.Dynamics
{
    public delegate object InvocationDelegate(
        MethodInfo method,
        object[] parameters);
}
