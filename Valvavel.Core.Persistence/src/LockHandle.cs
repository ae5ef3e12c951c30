/*
 * Holds the values of one lock; only Id can change after construction. The shorter constructors
 * chain into the eight-argument one and pass null for whatever they leave out. Only the
 * nine-argument constructor also stores a provider name, so every other handle reports a null
 * DatabaseProviderName. Dependent handles are copied into a private list at construction and
 * exposed read-only.
 */
using System.Collections.Generic;

namespace Valvavel.Core.Persistence
{
    public class LockHandle : ILockHandle
    {
        private readonly string _targetByString;
        private readonly string _databaseProviderName;

        private readonly int? _targetById;
        private readonly System.Enum _lockType;
        private readonly System.Enum _lockReason;
        private readonly string _user;
        private readonly string _remoteHost;
        private readonly string _lockText;
        /// <summary>
        /// Starts empty so that DependentLockHandles and ToString work when no dependents are
        /// given.
        /// </summary>
        private readonly List<ILockHandle> _dependentLockHandles = new List<ILockHandle>();
        private long? _id;

        /// <summary>
        /// Every field stays null and the dependent list stays empty.
        /// </summary>
        public LockHandle()
            : this(null, null, null, null, null, null, null, null)
        {
        }

        public LockHandle(string targetByString)
            : this(targetByString, null, null, null, null, null, null, null)
        {
        }

        public LockHandle(string targetByString, string user, string remoteHost, string lockText)
            : this(targetByString, null, null, null, user, remoteHost, lockText, null)
        {
        }

        public LockHandle(System.Enum lockType, System.Enum lockReason)
            : this(null, null, lockType, lockReason, null, null, null, null)
        {
        }

        public LockHandle(string targetByString, System.Enum lockType, System.Enum lockReason, string lockText)
            : this(targetByString, null, lockType, lockReason, null, null, lockText, null)
        {
        }

        public LockHandle(string targetByString, System.Enum lockType, IEnumerable<ILockHandle> dependentLockHandles)
            : this(targetByString, null, lockType, null, null, null, null, dependentLockHandles)
        {
        }

        /// <summary>
        /// The int is widened to int?, so this overload and the next one always set TargetById,
        /// while the overloads taking only a string leave it null.
        /// </summary>
        public LockHandle(int targetById, System.Enum lockType, System.Enum lockReason, string user, string remoteHost,
            string lockText)
            : this(null, targetById, lockType, lockReason, user, remoteHost, lockText, null)
        {
        }

        public LockHandle(string targetByString, int targetById, System.Enum lockType, System.Enum lockReason,
            string user, string remoteHost, string lockText)
            : this(targetByString, targetById, lockType, lockReason, user, remoteHost, lockText, null)
        {
        }

        /// <summary>
        /// A null dependentLockHandles is allowed and leaves the list empty.
        /// </summary>
        public LockHandle(string targetByString, int? targetById, System.Enum lockType, System.Enum lockReason, string user,
            string remoteHost, string lockText, IEnumerable<ILockHandle> dependentLockHandles)
        {
            _targetByString = targetByString;

            _targetById = targetById;
            _lockType = lockType;
            _lockReason = lockReason;
            _user = user;
            _remoteHost = remoteHost;
            _lockText = lockText;

            if (dependentLockHandles != null)
            {
                // AddRange copies the items, so later changes to the caller's collection are not
                // seen here.
                _dependentLockHandles.AddRange(dependentLockHandles);
            }
        }

        /// <summary>
        /// Matches the eight-argument constructor plus the provider name. The two have separate
        /// bodies, so a field added to one must also be set in the other.
        /// </summary>
        public LockHandle(string provider, string targetByString, int? targetById, System.Enum lockType, System.Enum lockReason,
            string user, string remoteHost, string lockText, IEnumerable<ILockHandle> dependentLockHandles)
        {
            _databaseProviderName = provider;
            _targetByString = targetByString;
            _targetById = targetById;
            _lockType = lockType;
            _lockReason = lockReason;
            _user = user;
            _remoteHost = remoteHost;
            _lockText = lockText;

            if (dependentLockHandles != null)
            {
                _dependentLockHandles.AddRange(dependentLockHandles);
            }
        }

        #region ILockHandle Members

        public string DatabaseProviderName
        {
            get { return _databaseProviderName; }
        }

        public string TargetByString
        {
            get { return _targetByString; }
        }

        public int? TargetById
        {
            get { return _targetById; }
        }

        public System.Enum LockType
        {
            get { return _lockType; }
        }

        public System.Enum LockReason
        {
            get { return _lockReason; }
        }

        public string User
        {
            get { return _user; }
        }

        public string RemoteHost
        {
            get { return _remoteHost; }
        }

        public string LockText
        {
            get { return _lockText; }
        }

        public IEnumerable<ILockHandle> DependentLockHandles
        {
            get
            {
                // Returns a new read-only wrapper over the live list on each call; callers cannot
                // add or remove dependents through it.
                return new System.Collections.ObjectModel.ReadOnlyCollection<ILockHandle>(_dependentLockHandles);
            }
        }

        public long? Id
        {
            get { return _id; }
            set { _id = value; }
        }

        #endregion

        /// <summary>
        /// Formats LockType, an underscore, TargetByString and then the dependent count. Null
        /// values format as empty text, so a handle with nothing set gives "_ 0 dependents".
        /// </summary>
        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "{0}_{1} {2} dependents", LockType, TargetByString, _dependentLockHandles.Count);
        }
    }
}
