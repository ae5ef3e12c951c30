namespace Valvavel.Core.Persistence.Transactions
{
    /// <summary>
    /// Represents an association between a transaction and enlisted durable resource manager.
    /// </summary>
    public class Enlistment
    {
        /// <summary>
        /// Done hands this enlistment back, so the owner can mark the participant held in
        /// EnlistmentNotification as done.
        /// </summary>
        private readonly EnlistmentCallback _doneCallback;

        private IEnlistmentNotification _enlistmentNotification;

        /// <summary>
        /// The owner repoints this before each participant call. One instance serves every
        /// participant of a pass.
        /// </summary>
        internal IEnlistmentNotification EnlistmentNotification
        {
            get
            {
                return _enlistmentNotification;
            }

            set
            {
                _enlistmentNotification = value;
            }
        }

        internal Enlistment(EnlistmentCallback doneCallback)
        {
            _doneCallback = doneCallback;
        }

        /// <summary>
        /// Notifies the transaction manager that the enlisted durable resource manager has completed its work.
        /// </summary>
        public void Done()
        {
            _doneCallback(this);
        }
    }
}
