namespace Valvavel.Core.Persistence.Transactions
{
    /// <summary>
    /// This entry has neither a scope nor a transaction, so both properties return null.
    /// </summary>
    internal class EntityTransactionScopeSidelineJournalItem : EntityTransactionScopeJournalItem
    {
        public EntityTransactionScopeSidelineJournalItem() : base(null, null) // bad design, but save and fast
        {
        }
    }
}
