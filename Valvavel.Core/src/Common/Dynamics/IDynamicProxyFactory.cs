/*
 * Creates an instance of a reference type from an InvocationDelegate handler, and produces a type
 * name for a Type.
 */
using System;

namespace Valvavel.Core.Common.Dynamics
{
    public interface IDynamicProxyFactory
    {
        TInterfaceType Create<TInterfaceType>(InvocationDelegate handler) where TInterfaceType : class;

        string CreateTypeName(Type type);
    }
}
