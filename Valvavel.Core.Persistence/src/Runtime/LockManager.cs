using System;
using System.Collections.Generic;
using System.Threading;
using Valvavel.Core.Persistence.Utilities;
using VALVAVEL.Core.Persistence.v3._0.Resources;

namespace Valvavel.Core.Persistence.Runtime
{
	/// <summary>
	///		Base (and abstract) class for lock managers.
	/// </summary>
	public abstract class LockManager : ILockManager
	{
		#region Events

		/// <summary>
		/// The event corresponding to the occurance of the locking process.
		/// </summary>
		public event EventHandler<LockManagerEventArgs> Locking;

		/// <summary>
		/// The event corresponding to the occurance of the locked process.
		/// </summary>
		public event EventHandler<LockManagerEventArgs> Locked;

		/// <summary>
		/// The event corresponding to the occurance of the unlocking process.
		/// </summary>
		public event EventHandler<LockManagerEventArgs> Unlocking;

		/// <summary>
		/// The event corresponding to the occurance of the unlocked process.
		/// </summary>
		public event EventHandler<LockManagerEventArgs> Unlocked;
		#endregion

		#region Private fields

		/// <summary>
		/// Every lock and unlock runs inside a scope of this context.
		/// </summary>
		private IEntityContext _entityContext;

		#endregion

		#region Public properties

		/// <summary>
		/// The entity context onto which transactions are applied.
		/// </summary>
		public IEntityContext EntityContext
		{
			get { return _entityContext; }
			// Replacing a set context first calls Shutdown, which releases locks taken through the
			// old one; the first assignment does not.
			set
			{
				if (_entityContext != null) 
				{
					Shutdown();
				}

				_entityContext = value; 
			}
		}

		#endregion

		#region Locking methods

		/// <summary>
		/// Attempts to lock the specified lock handle.
		/// </summary>
		/// <param name="handle">The locking handle to be locked.</param>
		/// <param name="retries">The number of retries to acquire the lock.</param>
		/// <param name="timeout">The timespan of every lock retry.</param>
		/// <exception cref="System.ArgumentNullException">
		/// The <strong>handle</strong> is a null reference.
		/// </exception>
		/// <exception cref="Valvavel.Core.Persistence.Runtime.LockException">
		/// The lock has not been acquired in the number of retries.
		/// </exception>
		public virtual void Lock(ILockHandle handle, int retries, TimeSpan timeout)
		{
			// Locking is raised and the handle null-checked before any attempt; Locked is raised
			// per handle only on success.
			OnLocking(handle);

			ILockErrorInfo lockErrorInfo = null;
			// On failure lockErrorInfo holds the last attempt's error, or stays null when retries
			// is zero or less and no attempt ran.
			if (!InternalPerformLock(handle, ref lockErrorInfo, retries, timeout))
			{
				throw new LockException(lockErrorInfo);
			}

			// Dependent handles are locked only after the parent succeeds; if one fails, the
			// parent and earlier dependents stay locked.
			if (handle.DependentLockHandles != null)
			{
				Lock(handle.DependentLockHandles, retries, timeout);
			}
		}

		/// <summary>
		/// Attempts to lock the specified lock handle.
		/// </summary>
		/// <param name="handle">The locking handle to be locked.</param>
		/// <exception cref="Valvavel.Core.Persistence.Runtime.LockException">
		/// The lock has not been acquired in the number of retries.
		/// </exception>
		/// <exception cref="System.ArgumentNullException">
		/// The <strong>handle</strong> is a null reference.
		/// </exception>
		public virtual void Lock(ILockHandle handle)
		{
			// A single attempt with zero wait.
			Lock(handle, 1, new TimeSpan()); // once with timeout zero
		}

		/// <summary>
		/// Attempts to lock the specified lock handle.
		/// </summary>
		/// <param name="handle">The locking handle to be locked.</param>
		/// <param name="options">The lock options.</param>
		/// <exception cref="System.ArgumentNullException">
		/// The <strong>handle</strong> or <strong>options</strong> is a null reference.
		/// </exception>
		/// <exception cref="Valvavel.Core.Persistence.Runtime.LockException">
		/// The lock has not been acquired in the number of retries.
		/// </exception>
		public virtual void Lock(ILockHandle handle, LockManagerOptions options)
		{
			if (options == null)
			{
				throw new ArgumentNullException("options");
			}

			Lock(handle, options.Retries, options.Timeout);
		}

		/// <summary>
		/// Attempts to lock the specified lock handle.
		/// </summary>
		/// <param name="handles">The locking handles to be locked.</param>
		/// <param name="retries">The number of retries to acquire the lock.</param>
		/// <param name="timeout">The timespan of every lock retry.</param>
		/// <exception cref="System.ArgumentNullException">
		/// The <strong>handles</strong> is a null reference.
		/// </exception>
		/// <exception cref="Valvavel.Core.Persistence.Runtime.LockException">
		/// The lock has not been acquired in the number of retries.
		/// </exception>
		public virtual void Lock(IEnumerable<ILockHandle> handles, int retries, TimeSpan timeout)
		{
			if (handles == null)
			{
				throw new ArgumentNullException("handles");
			}

			foreach (ILockHandle handle in handles)
			{
				Lock(handle, retries, timeout);
			}
		}

		/// <summary>
		/// Attempts to lock the specified lock handle.
		/// </summary>
		/// <param name="handles">The locking handles to be locked.</param>
		/// <param name="options">The lock options.</param>
		/// <exception cref="System.ArgumentNullException">
		/// The <strong>handle</strong> or <strong>options</strong> is a null reference.
		/// </exception>
		/// <exception cref="Valvavel.Core.Persistence.Runtime.LockException">
		/// The lock has not been acquired in the number of retries.
		/// </exception>
		public virtual void Lock(IEnumerable<ILockHandle> handles, LockManagerOptions options)
		{
			// Unlike the single-handle overload, a null options throws NullReferenceException here
			// rather than ArgumentNullException.
			Lock(handles, options.Retries, options.Timeout);
		}


		/// <summary>
		/// Attempts to lock the specified lock handle.
		/// </summary>
		/// <param name="handles">The locking handles to be locked.</param>
		/// <exception cref="Valvavel.Core.Persistence.Runtime.LockException">
		/// The lock has not been acquired in the number of retries.
		/// </exception>
		/// <exception cref="System.ArgumentNullException">
		/// The <strong>handles</strong> is a null reference.
		/// </exception>
		public virtual void Lock(IEnumerable<ILockHandle> handles)
		{
			if (handles == null)
			{
				throw new ArgumentNullException("handles");
			}

			// One attempt per handle with no wait.
			Lock(handles, 1, new TimeSpan()); // just once with 0 timeout
		}


		/// <summary>
		/// Attempts to lock the specified lock handle.
		/// </summary>
		/// <param name="handle">The locking handle to be locked.</param>
		/// <param name="retries">The number of retries to acquire the lock.</param>
		/// <param name="timeout">The timespan of every lock retry.</param>
		/// <returns><strong>True</strong> if the lock has been succesfull (locked), <strong>false</strong> otherwise.</returns>
		/// <exception cref="System.ArgumentNullException">
		/// The <strong>handle</strong> is a null reference.
		/// </exception>
		public virtual bool TryLock(ILockHandle handle, int retries, TimeSpan timeout)
		{
			OnLocking(handle);

			ILockErrorInfo lockErrorInfo = null;
			// A failed parent skips its dependents; a failed dependent returns false while the
			// parent remains locked.
			bool success = InternalPerformLock(handle, ref lockErrorInfo, retries, timeout);
			if (success && handle.DependentLockHandles != null)
			{
				success = TryLock(handle.DependentLockHandles, retries, timeout);
			}

			return success;
		}

		/// <summary>
		/// Attempts to lock the specified lock handle.
		/// </summary>
		/// <param name="handle">The locking handle to be locked.</param>
		/// <returns><strong>True</strong> if the lock has been succesfull (locked), <strong>false</strong> otherwise.</returns>
		/// <exception cref="System.ArgumentNullException">
		/// The <strong>handle</strong> is a null reference.
		/// </exception>
		public virtual bool TryLock(ILockHandle handle)
		{
			return TryLock(handle, 1, new TimeSpan());
		}

		/// <summary>
		/// Attempts to lock the specified lock handle.
		/// </summary>
		/// <param name="handles">The locking hadnle to be locked.</param>
		/// <param name="retries">The number of retries to acquire the lock.</param>
		/// <param name="timeout">The timespan of every lock retry.</param>
		/// <returns><strong>True</strong> if the lock has been succesfull (locked), <strong>false</strong> otherwise.</returns>
		/// <exception cref="System.ArgumentNullException">
		/// The <strong>handles</strong> is a null reference.
		/// </exception>
		public virtual bool TryLock(IEnumerable<ILockHandle> handles, int retries, TimeSpan timeout)
		{
			if (handles == null)
			{
				throw new ArgumentNullException("handles");
			}

			// Stops at the first failure; handles locked before it are not released.
			foreach (ILockHandle handle in handles)
			{
				if (!TryLock(handle, retries, timeout))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Attempts to lock the specified lock handle.
		/// </summary>
		/// <param name="handles">The locking hadnle to be locked.</param>
		/// <returns><strong>True</strong> if the lock has been succesfull (locked), <strong>false</strong> otherwise.</returns>
		/// <exception cref="System.ArgumentNullException">
		/// The <strong>handles</strong> is a null reference.
		/// </exception>
		public virtual bool TryLock(IEnumerable<ILockHandle> handles)
		{
			if (handles == null)
			{
				throw new ArgumentNullException("handles");
			}

			return TryLock(handles, 1, new TimeSpan()); // once with 0 timeout
		}


		/// <summary>
		/// Determines if the specified lock handle is actively locked or not.
		/// </summary>
		/// <param name="handle">The locking handle to be checked.</param>
		/// <returns><strong>True</strong> if it is active locked, <strong>false</strong> if it is inactive.</returns>
		/// <exception cref="System.ArgumentNullException">
		/// The <strong>handle</strong> is a null reference.
		/// </exception>
		public abstract bool IsLocked(ILockHandle handle);

		#endregion

		#region Other lock manager memebers

		/// <summary>
		/// Unlocks the specified lock handle.
		/// </summary>
		/// <param name="handle">The locking handle to be unlocked.</param>
		/// <exception cref="Valvavel.Core.Persistence.Runtime.LockException">
		/// The handle could not be unlocked - usually this indicates that the 
		/// corresponding entry is missing in the repository and so is unlocked,
		/// or the lock is active but the repository is open as read-only.
		/// </exception>
		/// <exception cref="System.ArgumentNullException">
		/// The <strong>handle</strong> is a null reference.
		/// </exception>
		public virtual void Unlock(ILockHandle handle)
		{
			// Unlocking is raised before the attempt; Unlocked is raised only when PerformUnlock
			// succeeds, otherwise LockException is thrown.
			OnUnlocking(handle);

			using (new EntityContextScope(_entityContext))
			{
				ILockErrorInfo lockErrorInfo;
				if (!PerformUnlock(handle, out lockErrorInfo))
				{
					throw new LockException(lockErrorInfo);
				}
			}

			OnUnlocked(handle);

			if (handle.DependentLockHandles != null)
			{
				foreach (ILockHandle dependentHandle in handle.DependentLockHandles)
				{
					// A dependent shared with another handle of the same owner may already be released.
					if (IsLocked(dependentHandle))
						Unlock(dependentHandle);
				}
			}
		}


		/// <summary>
		/// Shuts down the connection to the lock repository, releasing any acquired locks.
		/// </summary>
		public abstract void Shutdown();


		#endregion

		#region On-Event methods

		/// <summary>
		/// Invokes the Locking event.
		/// </summary>
		/// <param name="lockingHandle">The handle within the locking event invokation.</param>
		/// <exception cref="System.ArgumentNullException">
		/// The <strong>lockingHandle</strong> is a null reference.
		/// </exception>
		protected virtual void OnLocking(ILockHandle lockingHandle)
		{
			if (lockingHandle == null)
			{
				throw new ArgumentNullException("lockingHandle");
			}

			// The delegate is copied to a local so an unsubscribe on another thread between the
			// check and the call cannot cause a null call.
			EventHandler<LockManagerEventArgs> handler = Locking;
			if (handler != null) 
			{
				handler(this, new LockManagerEventArgs(lockingHandle));
			}
		}

		/// <summary>
		/// Invokes the Locked event.
		/// </summary>
		/// <param name="lockingHandle">The handle within the locked event invokation.</param>
		/// <exception cref="System.ArgumentNullException">
		/// The <strong>lockingHandle</strong> is a null reference.
		/// </exception>
		protected virtual void OnLocked(ILockHandle lockingHandle)
		{
			if (lockingHandle == null)
			{
				throw new ArgumentNullException("lockingHandle");
			}

			EventHandler<LockManagerEventArgs> handler = Locked;
			if (handler != null) 
			{
				handler(this, new LockManagerEventArgs(lockingHandle));
			}
		}

		/// <summary>
		/// Invokes the Unlocking event.
		/// </summary>
		/// <param name="lockingHandle">The handle within the unlocking event invokation.</param>
		/// <exception cref="System.ArgumentNullException">
		/// The <strong>lockingHandle</strong> is a null reference.
		/// </exception>
		protected virtual void OnUnlocking(ILockHandle lockingHandle)
		{
			if (lockingHandle == null)
			{
				throw new ArgumentNullException("lockingHandle");
			}

			EventHandler<LockManagerEventArgs> handler = Unlocking;
			if (handler != null) 
			{
				handler(this, new LockManagerEventArgs(lockingHandle));
			}
		}

		/// <summary>
		/// Invokes the Unlocked event.
		/// </summary>
		/// <param name="lockingHandle">The handle within the unlocked event invokation.</param>
		/// <exception cref="System.ArgumentNullException">
		/// The <strong>lockingHandle</strong> is a null reference.
		/// </exception>
		protected virtual void OnUnlocked(ILockHandle lockingHandle)
		{
			if (lockingHandle == null)
			{
				throw new ArgumentNullException("lockingHandle");
			}

			EventHandler<LockManagerEventArgs> handler = Unlocked;
			if (handler != null) 
			{
				handler(this, new LockManagerEventArgs(lockingHandle));
			}
		}

		#endregion

		#region Abstract Locking methods

		/// <summary>
		/// Performs actual locking operation on a lock handle and fills in
		/// the lock error information object if the operation fails.
		/// </summary>
		/// <param name="handle">Handle to be locked.</param>
		/// <param name="lockErrorInfo">The error information object to be filled in.</param>
		/// <returns>True if the lock has been succesfull (locked), false otherwise.</returns>
		protected abstract bool PerformLock(ILockHandle handle, out ILockErrorInfo	lockErrorInfo);

		/// <summary>
		/// Performs actual unlocking operation on a lock handle and fills in
		/// the lock error information object if the operation fails.
		/// </summary>
		/// <param name="handle">Handle to be unlocked.</param>
		/// <param name="lockErrorInfo">The error information object to be filled in.</param>
		/// <returns>True if the unlock has been succesfull, false otherwise.</returns>
		protected abstract bool PerformUnlock(ILockHandle handle, out ILockErrorInfo lockErrorInfo);

		#endregion

		#region Utility methods

		// returns time span to wait from retries and timeout
		private static TimeSpan GetWait(int retries, TimeSpan timeout)
		{
			// The total timeout is split evenly between attempts; zero or negative retries give no
			// wait.
			var retval = TimeSpan.Zero;

			// retries > 0?
			if (retries > 0)
			{
				// compute wait
				retval = TimeSpan.FromMilliseconds(timeout.TotalMilliseconds / retries);
			}

			return retval;
		}

		// performs actual locking and returns true if the lock has been acquired
		private bool InternalPerformLock(ILockHandle handle, ref ILockErrorInfo lockErrorInfo,
			int retries, TimeSpan timeout)
		{
			// compute wait time
			TimeSpan wait = GetWait(retries, timeout);

			// The lock attempts run with this manager's context as the current scope.
			using (new EntityContextScope(_entityContext))
			{
				// Zero or negative retries make no attempt and return false.
				for (int i = 0; i < retries; i++)
				{
					// perform lock
					if (PerformLock(handle, out lockErrorInfo))
					{
						OnLocked(handle);
						return true;
					}

					// fail; wait
					if (i < (retries - 1))
					{
						Thread.Sleep(wait);
					}
				}
			}

			return false;
		}

		#endregion
	}
}
