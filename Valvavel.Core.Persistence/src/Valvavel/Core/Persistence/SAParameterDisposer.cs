/*
 * Releases the parameters of an IDbCommand without disposing the command, by calling each
 * parameter's non-public SetSADataItemValue method with IntPtr.Zero through an emitted delegate.
 * DisposeSAParameters filters commands, Dispose fetches a cached delegate for the current thread,
 * and CreateDisposeDelegate builds that delegate.
 */
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Reflection.Emit;
using Microsoft.Win32;

namespace Valvavel.Core.Persistence
{
    /// <summary>
    /// CA2000 only get fixed if DBCommand.Dispose() is called. Calling command.Dispose() does close the opened DB Connection which destroys our stuff.
    /// This class emits a delegate that replicates the behavior of the "Dispose()" call on a <see cref="DbParameter" /> item of a  <see cref="DbParameterCollection"/>. 
    /// </summary>
    internal static class SAParameterDisposer
    {
        /// <summary>
        /// Keyed by managed thread id, so the delegate built from the first parameter seen on a
        /// thread is reused for every later object on that thread. A cached null skips all later
        /// calls on that thread.
        /// </summary>
        private static readonly ConcurrentDictionary<int, DisposeDelegate> _disposeDelegateCache = new ConcurrentDictionary<int, DisposeDelegate>();
        /// <summary>
        /// Read once, when the type is initialized. A missing value name yields the default "1". A
        /// missing key gives null, which converts to an empty string and turns the feature off.
        /// </summary>
        private static readonly bool _isEnabled = Convert.ToString(Registry.GetValue("HKEY_CURRENT_USER\\SOFTWARE\\Tallatix\\Gemeinsame Dateien\\Optionen", "DisposeSAParameters", "1")) == "1";

        public static void DisposeSAParameters(this IDbCommand command)
        {
            if (!_isEnabled)
            {
                return;
            }

            // Only collections whose runtime type name is exactly SAParameterCollection are
            // handled.
            if (command == null || command.Parameters == null || command.Parameters.GetType().Name != "SAParameterCollection")
            {
                return;
            }

            foreach (var parameter in command.Parameters)
            {
                parameter.Dispose();
            }
        }

        private static void Dispose(this object obj)
        {
            int threadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
            DisposeDelegate disposeMethod = _disposeDelegateCache.GetOrAdd(threadId, key => CreateDisposeDelegate(obj));
            if (disposeMethod == null)
            {
                return;
            }

            // Finalization is suppressed only when a delegate exists, and before it is called.
            GC.SuppressFinalize(obj);
            disposeMethod(obj, IntPtr.Zero);
        }

        private static DisposeDelegate CreateDisposeDelegate(object obj)
        {
            // Making the parameter's type the owner lets the emitted IL call a non-public member.
            var dyn = new DynamicMethod("Dispose", null, new[] { typeof(object), typeof(IntPtr) }, obj.GetType());
            var disposeMethod = obj.GetType().GetMethod("SetSADataItemValue", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
            if (disposeMethod == null)
            {
                return null;
            }

            var gen = dyn.GetILGenerator();
            gen.Emit(OpCodes.Ldarg_0);
            gen.Emit(OpCodes.Ldarg_1);
            // Passes the object as the instance and IntPtr.Zero as the single argument.
            gen.EmitCall(OpCodes.Call, disposeMethod, null);
            gen.Emit(OpCodes.Ret);

            return (DisposeDelegate)dyn.CreateDelegate(typeof(DisposeDelegate));
        }

        private delegate void DisposeDelegate(object obj, IntPtr val);
    }
}
