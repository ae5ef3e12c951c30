using System;

namespace Valvavel.Core.Common.Dynamics {
    /// <summary>
    /// Fabrik für dynamische Proxies.
    /// </summary>
    public interface IDynamicProxyFactory {
        /// <summary>
        /// Creates the specified type.
        /// </summary>
        /// <typeparam name="TInterfaceType">The type of the interface type.</typeparam>
        /// <returns></returns>
        TInterfaceType Create<TInterfaceType>(InvocationDelegate handler) where TInterfaceType : class;

        /// <summary>
        /// Creates a type name.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        string CreateTypeName(Type type);
    }
}
