/*
 * Describes one lock: its target, given by string or by number, its type and reason, the user and
 * remote host, its text, and the locks that depend on it.
 */
using System.Collections.Generic;

namespace Valvavel.Core.Persistence
{
    public interface ILockHandle
    {
        string DatabaseProviderName { get; }

        string TargetByString { get; }
        int? TargetById { get; }
        System.Enum LockType { get; }
        System.Enum LockReason { get; }
        string User { get; }
        string RemoteHost { get; }
        string LockText { get; }
        IEnumerable<ILockHandle> DependentLockHandles { get; }

        /// <summary>
        /// The only settable member, so an identifier can be assigned after the handle is built.
        /// </summary>
        long? Id { get; set; }
    }
}
