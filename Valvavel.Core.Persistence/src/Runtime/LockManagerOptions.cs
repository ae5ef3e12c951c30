using System;

namespace Valvavel.Core.Persistence.Runtime
{
	/// <summary>
	///		Describes various lock options, timeout, number of retries, etc.
	/// </summary>
	public class LockManagerOptions
	{
		private TimeSpan _timeout;
		private int _retries;

		/// <summary>
		///		Creates an instance of <i>LockManagerOptions</i>.
		/// </summary>
		public LockManagerOptions()
            : this(TimeSpan.Zero, 0)
		{
		}

		/// <summary>
		///		Creates an instance of <i>LockManagerOptions</i>.
		/// </summary>
		/// <param name="timeout"><see cref="Timeout"/></param>
		/// <param name="retries"><see cref="Retries"/></param>
		public LockManagerOptions(TimeSpan timeout, int retries)
		{
			// Values are stored as given; retries of zero or less make no attempt, and the timeout
			// is split evenly between retries.
			_timeout = timeout;
			_retries = retries;
		}

		/// <summary>
		///		The timeout when trying to acquire a lock.
		/// </summary>
		public TimeSpan Timeout
		{
			get { return _timeout; }
			set { _timeout = value; }
		}

		/// <summary>
		///		Number of retries when trying to acquire lock 
		///		before failing with exception.
		/// </summary>
		public int Retries
		{
			get { return _retries; }
			set { _retries = value; }
		}
	}
}
