/*
 * Pairs an EntityTransactionScope with a System.Transactions Transaction. The scope is fixed at
 * construction, while the transaction can be replaced through CurrentTransaction.
 */
using System.Diagnostics;
using System.Transactions;

namespace Valvavel.Core.Persistence.Transactions
{
    [DebuggerDisplay("EntityTransactionScope = {Id = {_entityTransactionScope.RuntimeId.Value}; IsRoot = {_entityTransactionScope.IsRoot};}; Transaction = {_currentTransaction}")]
    internal class EntityTransactionScopeJournalItem
    {
        private Transaction _currentTransaction;

        private readonly EntityTransactionScope _entityTransactionScope;

        /// <summary>
        /// Neither argument is checked; EntityTransactionScopeSidelineJournalItem passes null for
        /// both.
        /// </summary>
        public EntityTransactionScopeJournalItem(EntityTransactionScope entityTransactionScope, Transaction ambientTransaction)
        {
            _currentTransaction = ambientTransaction;
            _entityTransactionScope = entityTransactionScope;
        }

        public Transaction CurrentTransaction
        {
            get
            {
                return _currentTransaction;
            }

            set
            {
                _currentTransaction = value;
            }
        }

        public EntityTransactionScope EntityTransactionScope
        {
            get
            {
                return _entityTransactionScope;
            }
        }
    }
}
