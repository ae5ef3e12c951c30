using System.Collections.Generic;

namespace Valvavel.Core.Persistence.Runtime
{
	/// <summary>
	/// Lock manager that keeps its locks in a table of this process: a target (provider, string
	/// or id, lock type) is held by the LockingEntityTransactionScope that locked it, which may lock
	/// it again; a lock by any other scope is refused with ConflictingLock and the holding lock in
	/// its LockErrorInfo. PersistenceKernel registers it as ILockManager.
	/// </summary>
	internal sealed class InProcessLockManager : LockManager
	{
		private static readonly Dictionary<string, LockInfo> _locks = new Dictionary<string, LockInfo>();
		private readonly List<string> _ownLocks = new List<string>();

		/// <summary>
		/// Works in the entity context of the scope that first asks for it.
		/// </summary>
		public InProcessLockManager()
		{
			EntityContext = EntityContextScope.Current;
		}

		public override bool IsLocked(ILockHandle handle)
		{
			lock (_locks)
			{
				return _locks.ContainsKey(GetKey(handle));
			}
		}

		public override void Shutdown()
		{
			lock (_locks)
			{
				foreach (string key in _ownLocks)
				{
					_locks.Remove(key);
				}
				_ownLocks.Clear();
			}
		}

		protected override bool PerformLock(ILockHandle handle, out ILockErrorInfo lockErrorInfo)
		{
			string key = GetKey(handle);
			lock (_locks)
			{
				LockInfo holder;
				if (_locks.TryGetValue(key, out holder))
				{
					lockErrorInfo = null;
					if (holder.Owner == LockingEntityTransactionScope.Current)
					{
						return true;
					}

					lockErrorInfo = new LockErrorInfo(LockErrorReason.ConflictingLock, new List<ILockInfo> { holder });
					return false;
				}

				_locks.Add(key, new LockInfo(handle, LockingEntityTransactionScope.Current));
				_ownLocks.Add(key);
				lockErrorInfo = null;
				return true;
			}
		}

		protected override bool PerformUnlock(ILockHandle handle, out ILockErrorInfo lockErrorInfo)
		{
			string key = GetKey(handle);
			lock (_locks)
			{
				LockInfo holder;
				if (!_locks.TryGetValue(key, out holder) || holder.Owner != LockingEntityTransactionScope.Current)
				{
					lockErrorInfo = new LockErrorInfo(LockErrorReason.InvalidHandle, null);
					return false;
				}

				_locks.Remove(key);
				_ownLocks.Remove(key);
				lockErrorInfo = null;
				return true;
			}
		}

		private static string GetKey(ILockHandle handle)
		{
			return string.Join("|", handle.DatabaseProviderName, handle.TargetByString, handle.TargetById, handle.LockType);
		}

		/// <summary>
		/// The lock that holds a target and the scope that holds it.
		/// </summary>
		private sealed class LockInfo : ILockInfo
		{
			private readonly ILockHandle _lockHandle;

			public LockInfo(ILockHandle lockHandle, LockingEntityTransactionScope owner)
			{
				_lockHandle = lockHandle;
				Owner = owner;
			}

			public LockingEntityTransactionScope Owner { get; private set; }

			public ILockHandle LockHandle
			{
				get { return _lockHandle; }
			}
		}
	}
}
