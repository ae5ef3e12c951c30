/*
 * Bundles the reason a lock failed with a read-only view of the lock entries involved.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Valvavel.Core.Persistence
{
	public class LockErrorInfo : ILockErrorInfo
	{

		private readonly LockErrorReason _errorReason;
		private readonly ReadOnlyCollection<ILockInfo> _lockInfos;
		
		public LockErrorInfo(LockErrorReason errorReason, IList<ILockInfo> lockInfos)
		{
			_errorReason = errorReason;
			// A null list leaves LockInfos null rather than empty; a non-null list is wrapped, not
			// copied, so later changes to it show through.
			if (lockInfos != null)
			{
				_lockInfos = new ReadOnlyCollection<ILockInfo>(lockInfos);
			}
		}

		public LockErrorReason ErrorReason
		{
			get
			{
				return _errorReason;
			}
		}
		
		
		public ICollection<ILockInfo> LockInfos
		{
			get
			{
				return _lockInfos;
			}
		}

	
	}
}
