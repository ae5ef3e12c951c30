namespace Valvavel.Core.Persistence.Transactions
{
    /// <summary>
    /// Represents a promotable single phase enlistment to commit or rollback a transaction.
    /// </summary>
    public class PreparingEnlistment : Enlistment
    {
        /// <summary>
        /// These report this enlistment back to the owner, which records the vote for the
        /// participant it last assigned.
        /// </summary>
        private readonly EnlistmentCallback _preparedCallback;
        private readonly EnlistmentCallback _forceRollbackCallback;

        internal PreparingEnlistment(EnlistmentCallback doneCallback, EnlistmentCallback preparedCallback, EnlistmentCallback forceRollbackCallback) : base(doneCallback)
        {
            _preparedCallback = preparedCallback;
            _forceRollbackCallback = forceRollbackCallback;
        }

        /// <summary>
        /// Notifies the transaction manager that the enlisted durable resource manager has successfully completed the preparation phase.
        /// </summary>
        public void Prepared()
        {
            _preparedCallback(this);
        }

        /// <summary>
        /// Rollbacks the transaction.
        /// </summary>
        public void ForceRollback()
        {
            // As wired by EntityTransaction, one ForceRollback makes the whole prepare pass
            // non-committable.
            _forceRollbackCallback(this);
        }
    }
}
