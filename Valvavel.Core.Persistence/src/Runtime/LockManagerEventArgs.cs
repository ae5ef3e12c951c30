using System;

namespace Valvavel.Core.Persistence.Runtime
{
	/// <summary>
	///		Provides event arguments for lock manager events.
	/// </summary>
	public class LockManagerEventArgs : EventArgs
	{
		// the lock handle being operated
		private ILockHandle _lockHandle;

		/// <summary>
		///		Creates an instance of <see cref="LockManagerEventArgs"/>.
		/// </summary>
		/// <param name="lockHandle">The lock handle corresponding to this event.</param>
		public LockManagerEventArgs(ILockHandle lockHandle)
		{
			// The handle may be null here; only the lock manager's raise methods reject null.
			_lockHandle = lockHandle;
		}

		/// <summary>
		///		Creates an instance of <see cref="LockManagerEventArgs"/>.
		/// </summary>
		public LockManagerEventArgs()
            : this(null)
		{
		}

		/// <summary>
		///		The lock handle corresponding to this event.
		/// </summary>
		public ILockHandle LockHandle
		{
			get { return _lockHandle; }
			set { _lockHandle = value; }
		}
	}
}
