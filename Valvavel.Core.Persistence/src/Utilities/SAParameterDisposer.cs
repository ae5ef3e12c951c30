/*
 * Releases the values held by a command's parameters when the parameter collection's type is named
 * SAParameterCollection and the registry toggle is on. For each parameter it suppresses the
 * finalizer, then calls the type's non-public SetSADataItemValue with IntPtr.Zero through a
 * delegate emitted with DynamicMethod.
 */
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Reflection;
using System.Reflection.Emit;


namespace Valvavel.Core.Persistence.Utilities
{
    internal static class SAParameterDisposer
    {
        public static void DisposeSAParameters(this IDbCommand command)
        {
            if (!RegistryHelper.DisposeSAParameters || command == null || command.Parameters == null || command.Parameters.GetType().Name != "SAParameterCollection")
                return;

            foreach (var parameter in command.Parameters)
            {
                Dispose(parameter);
            }
        }

        private delegate void DisposeDelegate(object obj, IntPtr val);

        private static readonly ConcurrentDictionary<Int32, DisposeDelegate> _disposeDelegateCache = new ConcurrentDictionary<Int32, DisposeDelegate>();

        private static void Dispose(this object obj)
        {
            var threadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
            // The cache key is the managed thread id, so the delegate built from the first
            // parameter seen on a thread serves later calls on that thread. A null result is
            // stored too and makes those calls return early.
            var deleg = _disposeDelegateCache.GetOrAdd(threadId, key => CreateDisposeDelegate(obj));
            if (deleg == null)
                return;

            GC.SuppressFinalize(obj);
            deleg(obj, IntPtr.Zero);
        }

        private static DisposeDelegate CreateDisposeDelegate(object obj)
        {
            // Owned by the parameter's type so its IL may call that type's non-public method.
            var dynamicMethod = new DynamicMethod("Dispose", typeof(void), new[] { typeof(object), typeof(IntPtr) }, obj.GetType());
            var method = obj.GetType().GetMethod("SetSADataItemValue", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (method == null)
                return null;

            var il = dynamicMethod.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_1);
            il.EmitCall(OpCodes.Call, method, null);
            il.Emit(OpCodes.Ret);

            return (DisposeDelegate)dynamicMethod.CreateDelegate(typeof(DisposeDelegate));
        }
    }
}
