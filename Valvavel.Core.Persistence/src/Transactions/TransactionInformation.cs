namespace Valvavel.Core.Persistence.Transactions
{
    /// <summary>
    /// Represents the immutable non-distributed information of a <see cref="System.Transactions.Transaction"/>
    /// </summary>
    public class TransactionInformation
    {
        private readonly string _localIdentifier;

        public TransactionInformation(string localIdentifier)
        {
            // The identifier is stored as given. Null and empty values are accepted, and nothing
            // here checks uniqueness.
            _localIdentifier = localIdentifier;
        }

        /// <summary>
        /// Gets a string that uniquely identifies the transaction in this system instance.
        /// </summary>
        public string LocalIdentifier
        {
            get
            {
                return _localIdentifier;
            }
        }
    }
}
