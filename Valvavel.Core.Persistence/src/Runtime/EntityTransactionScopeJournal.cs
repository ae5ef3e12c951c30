using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Transactions;
using Valvavel.Core.Persistence.Transactions;
using VALVAVEL.Core.Diagnostics.LoggingV4;
using VALVAVEL.Core.Persistence.v3._0.Resources;

namespace Valvavel.Core.Persistence.Runtime
{
    /// <summary>
    /// This journal logs all <see cref="EntityTransactionScope"/> instances which have been created.
    /// A stack is used to push and pop <see cref="EntityTransactionScope"/> instances.
    /// The purpose of the stack is to get a unified and controlled way for services to work with
    /// <see cref="EntityTransactionScope"/> instances.
    /// </summary>
    internal static class EntityTransactionScopeJournal
    {
        /// <summary>
        /// The stack is per thread, so scopes opened on one thread are invisible to the journal on
        /// another, and each thread must register and unregister its own scopes.
        /// </summary>
        [ThreadStatic]
        private static Stack<EntityTransactionScopeJournalItem> _entityTransactionScopeJournalStack;

        /// <summary>
        /// Gets the number of <see cref="EntityTransactionScope"/> instances placed on the stack.
        /// </summary>
        public static int NumberOfStackedEntityTransactionScopes
        {
            get { return EntityTransactionScopeStack.Count; }
        }

        /// <summary>
        /// Gets all <see cref="EntityTransactionScope"/> instances which have been created.
        /// The stack is used to push and pop <see cref="EntityTransactionScope"/> instances.
        /// The purpose of the stack is to get a unified and controlled way for services to work with
        /// <see cref="EntityTransactionScope"/> instances.
        /// </summary>
        private static Stack<EntityTransactionScopeJournalItem> EntityTransactionScopeStack
        {
            get
            {
                // Created lazily because a ThreadStatic field initializer would only run on the
                // first thread; every other thread would see null.
                if (_entityTransactionScopeJournalStack == null)
                {
                    _entityTransactionScopeJournalStack = new Stack<EntityTransactionScopeJournalItem>();
                }
                return _entityTransactionScopeJournalStack;
            }
        }

        private static readonly Logger _log = LogManager.GetCurrentClassLogger();
        public static bool RootEntityTransactionScopeHasSystemTransaction()
        {
            // While a sideline item is on top, the journal reports no root system transaction,
            // whatever lies beneath it.
            if (TopElementIsEntityTransactionScopeSideline())
            {
                return false;
            }

            // Stack enumeration runs from the top (most recently pushed) down, so the first root
            // found is the innermost root scope.
            foreach (EntityTransactionScopeJournalItem item in EntityTransactionScopeStack)
            {
                // A sideline item below the top has no scope; meeting one here means the nesting
                // is out of order.
                if (item.EntityTransactionScope == null)
                {
                    throw new InvalidOperationException(ExceptionResources.InvalidEntityTransactionScopeStackOrder);
                }

                if (item.EntityTransactionScope.IsRoot)
                {
                    return item.CurrentTransaction != null;
                }
            }
            return false;
        }

        /// <summary>
        /// Determines whether the current <see cref="EntityTransactionScope"/> should become a root
        /// <see cref="EntityTransactionScope"/>.
        /// </summary>
        /// <param name="entityTransactionScopeOption">An <see cref="EntityTransactionScopeOption"/>.</param>
        /// <returns>Value <c>true</c> if the <see cref="EntityTransactionScope"/> should become a root, 
        /// otherwise <c>false</c>.</returns>
        public static bool IsRootEntityTransactionScope(EntityTransactionScopeOption entityTransactionScopeOption)
        {
            // A sideline on top or the RequiresNew option always starts a new root, regardless of
            // ambient transactions.
            if (TopElementIsEntityTransactionScopeSideline()
                || entityTransactionScopeOption == EntityTransactionScopeOption.RequiresNew)
            {
                // There was no previously saved EntityTransactionScope on the stack.
                return true;
            }

            // There are two different unequal situations:
            //
            // (1) No EntityTransaction
            // (2) No SystemTransaction
            bool systemTransactionIsNull = Transaction.Current == null;
            // Despite its name, this flag is true when an EntityTransactionScope is current.
            bool entityTransactionIsNull = EntityTransactionScope.Current != null;

            // Determine the current situation.
            if (systemTransactionIsNull)
            {
                // No system transaction but an open entity scope: the new scope nests inside that
                // scope.
                if (entityTransactionIsNull)
                {
                    return false;
                }
                return true;
            }

            // From here on a system transaction is ambient.
            if (EntityTransactionScopeStack.Count > 0)
            {
                EntityTransactionScopeJournalItem oldJournalItem = EntityTransactionScopeStack.Peek();
                // A parent that saves on its own dispose absorbs the child unless the child would
                // start its own entity transaction.
                if (oldJournalItem.EntityTransactionScope.CompleteMode == CompleteMode.SaveOnParentsDispose &&
                    !IsRootEntityTransaction(entityTransactionScopeOption))
                {
                    return false;
                }

                // Rebuild the logic from the legacy code.
                if (oldJournalItem.CurrentTransaction == Transaction.Current)
                {
                    // System scenario
                    if (EntityTransactionScope.Current != null)
                    {
                        // System scenario
                        return false;
                    }

                    // Lo & behold this is a new situtation.
                    return true;
                }
                // The ambient system transaction differs from the one recorded for the top scope,
                // so the new scope becomes a root.
                return true;
            }
            // An ambient system transaction with an empty journal makes the new scope a root.
            return true;
        }

        /// <summary>
        /// Determines whether the current EntityTransaction should become a root EntityTransaction.
        /// </summary>
        /// <param name="entityTransactionScopeOption">An <see cref="EntityTransactionScopeOption"/>.</param>
        /// <returns>Whether the current EntityTransaction should become a root EntityTransaction.</returns>
        public static bool IsRootEntityTransaction(EntityTransactionScopeOption entityTransactionScopeOption)
        {
            if (TopElementIsEntityTransactionScopeSideline()
                || entityTransactionScopeOption == EntityTransactionScopeOption.RequiresNew)
            {
                // There was no previously saved nesting.
                return true;
            }

            // There are two different unequal situations:
            //
            // (1) No EntityTransaction
            // (2) No SystemTransaction
            bool systemTransactionIsNull = Transaction.Current == null;
            // Despite its name, this flag is true when an EntityTransaction is current.
            bool entityTransactionIsNull = EntityTransaction.Current != null;

            // Determine the current situation.
            if (systemTransactionIsNull)
            {
                if (entityTransactionIsNull)
                {
                    return false;
                }
                return true;
            }

            if (EntityTransactionScopeStack.Count > 0)
            {
                EntityTransactionScopeJournalItem oldJournalItem = EntityTransactionScopeStack.Peek();

                // Rebuild the logic from the legacy code.
                if (oldJournalItem.CurrentTransaction == Transaction.Current)
                {
                    // System scenario
                    if (EntityTransactionScope.Current != null)
                    {
                        // System scenario
                        return false;
                    }

                    // Lo & behold this is a new situtation.
                    return true;
                }
                // The ambient system transaction differs from the one recorded for the top scope,
                // so a new root transaction is started.
                return true;
            }

            // Check for possible Entity transaction which has not been stored in the [ThreadStatic] journal.
            if (entityTransactionIsNull)
            {
                // With an empty journal, an EntityTransaction may still exist that was never
                // registered on this thread; joining it avoids a second root.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Register the <see cref="EntityTransactionScope"/> instance and its ambient <see cref="Transaction"/>.
        /// </summary>
        /// <param name="scope">The <see cref="EntityTransactionScope"/> instance.</param>
        /// <param name="ambientTransaction">The ambient <see cref="Transaction"/>.</param>
        public static void RegisterEntityTransactionScope(EntityTransactionScope scope,
            Transaction ambientTransaction)
        {
            // A null scope would later match sideline items, which carry no scope, in the lookups.
            if (scope == null) { throw new ArgumentNullException("scope"); }

            if (_log.IsDebugEnabled)
            {
                if (ambientTransaction == null)
                {
                    _log.Debug("EntityTransactionScope InstanceId: " +
                        "'{0}'; ambientTransaction == null", scope.RuntimeId.Value);
                }
                else
                {
                    System.Transactions.TransactionInformation transactionInformation = ambientTransaction.TransactionInformation;
                    _log.Debug(CultureInfo.InvariantCulture, "EntityTransactionScope InstanceId: '{0}'; " +
                        "Transaction Enlistment: CreationTime: '{1}'; " +
                        "Status: '{2}'; " +
                        "LocalIdentifier: '{3}'; " +
                        "DistributedIdentifier: '{4}';",
                        scope.RuntimeId.Value, transactionInformation.CreationTime,
                            transactionInformation.Status,
                            transactionInformation.LocalIdentifier,
                            transactionInformation.DistributedIdentifier);
                }
            }

            // Push the item on the stack.
            EntityTransactionScopeStack.Push(new EntityTransactionScopeJournalItem(scope, ambientTransaction));
        }

        /// <summary>
        /// Unregister the passed <see cref="EntityTransactionScope"/> instance.
        /// </summary>
        /// <param name="entityTransactionScope">The <see cref="EntityTransactionScope"/>
        /// which should be unregistered.</param>
        public static void UnregisterEntityTransactionScope(EntityTransactionScope entityTransactionScope)
        {
            // Pop the item on the stack.
            if (EntityTransactionScopeStack.Count > 0)
            {
                // The top item is popped before it is checked, so a mismatch still removes it from
                // the stack.
                EntityTransactionScopeJournalItem poppedJournalItem = EntityTransactionScopeStack.Pop();
                if (_log.IsDebugEnabled)
                {
                    _log.Debug("EntityTransactionScope InstanceId: '{0}'; EntityTransactionScopeStack Count: '{1}';",
                        poppedJournalItem.EntityTransactionScope.RuntimeId,
                        _entityTransactionScopeJournalStack.Count);
                }

                // Scopes must be unregistered in exact reverse order of registration; anything
                // else throws.
                if (poppedJournalItem.EntityTransactionScope == entityTransactionScope)
                {
                    return;
                }
            }

            // An empty stack also ends here, so unregistering without a matching register throws.
            throw new InvalidOperationException(ExceptionResources.InvalidEntityTransactionScope);
        }

        /// <summary>
        /// Register a sideline <see cref="EntityTransactionScope"/> which can be used for brief/isolated activities:
        /// e.g. check whether any currently open <see cref="EntityTransactionScope"/> are open.
        /// Creating a new <see cref="EntityTransactionScope"/> would not be a good solution: e.g. processing
        /// a BindingListExtend.Find().
        /// </summary>
        public static void RegisterSidelineEntityTransactionScope()
        {
            _log.Trace("RegisterSidelineEntityTransactionScope");
            // Push the item on the stack.
            EntityTransactionScopeStack.Push(new EntityTransactionScopeSidelineJournalItem());
        }

        /// <summary>
        /// Unregister sideline <see cref="EntityTransactionScope"/>.
        /// </summary>
        public static void UnregisterSidelineEntityTransactionScope()
        {
            // Pop the item on the stack.
            if (EntityTransactionScopeStack.Count > 0)
            {
                // As with scopes, the top item is removed even when it is not a sideline.
                EntityTransactionScopeJournalItem poppedJournalItem = EntityTransactionScopeStack.Pop();
                _log.Trace("UnregisterSidelineEntityTransactionScope");
                if (poppedJournalItem is EntityTransactionScopeSidelineJournalItem)
                {
                    return;
                }
            }

            throw new InvalidOperationException(ExceptionResources.InvalidEntityTransactionScopeStackOrder);
        }

        /// <summary>
        /// Register the ambient <see cref="Transaction"/> for the 
        /// <see cref="EntityTransactionScope"/> instance 
        /// which has been created without it.
        /// </summary>
        /// <param name="entityTransactionScope">The <see cref="EntityTransactionScope"/> instance.</param>
        /// <param name="ambientTransaction">The ambient <see cref="Transaction"/>.</param>
        public static void RegisterTransactionForEntityTransactionScope(
            EntityTransactionScope entityTransactionScope, Transaction ambientTransaction)
        {
            // Searches the whole stack, not just the top, so a scope further down can receive its
            // transaction.
            EntityTransactionScopeJournalItem journalItem = FindEntityTransactionScopeJournalItem(entityTransactionScope);
            if (journalItem != null)
            {
                _log.Debug("EntityTransactionScope found; " +
                    "InstanceId: '{0}'; EntityTransactionScopeStack Count: '{1}';",
                    journalItem.EntityTransactionScope.RuntimeId.Value,
                    _entityTransactionScopeJournalStack.Count);
                // Overwrites any transaction already recorded for the scope.
                journalItem.CurrentTransaction = ambientTransaction;
            }
            else
            {
                // A missing entry is only logged; -1 stands in for the id when the scope is null.
                _log.Debug("No EntityTransactionScope found for InstanceId: " +
                    "'{0}'; EntityTransactionScopeStack Count: '{1}';",
                    entityTransactionScope != null ? entityTransactionScope.RuntimeId.Value : -1,
                    _entityTransactionScopeJournalStack.Count);
            }
        }

        /// <summary>
        /// Does the top element etry exist and does it represent an EntityTransactionScopeSideline?
        /// </summary>
        /// <returns>True if the top element exists and represents a sideline, otherwise false.</returns>
        public static bool TopElementIsEntityTransactionScopeSideline()
        {
            if (EntityTransactionScopeStack.Count == 0)
                return false;
            return EntityTransactionScopeStack.Peek() is EntityTransactionScopeSidelineJournalItem;
        }

        /// <summary>
        /// Does the top element etry exist and does it represent an TopElementIsEntityVolatileScope?
        /// </summary>
        /// <returns>True if the top element exists and represents an EntityVolatileScope, otherwise false.</returns>
        public static bool TopElementIsEntityVolatileScope()
        {
            if (EntityTransactionScopeStack.Count == 0)
            {
                return false;
            }

            // A sideline item on top has a null scope, so this returns false rather than throwing.
            return EntityTransactionScopeStack.Peek().EntityTransactionScope is EntityVolatileScope;
        }

        /// <summary>
        /// Gets the corresponding <see cref="Transaction"/> for the passed <see cref="EntityTransactionScope"/> instance.
        /// </summary>
        /// <param name="entityTransactionScope">The <see cref="EntityTransactionScope"/> instance.</param>
        /// <returns>The corresponding <see cref="Transaction"/>.</returns>
        public static Transaction GetCorrespondingTransaction(EntityTransactionScope entityTransactionScope)
        {
            EntityTransactionScopeJournalItem journalItem = FindEntityTransactionScopeJournalItem(entityTransactionScope);
            // Null here means either the scope is not registered or it was registered without a
            // transaction.
            if (journalItem == null) { return null; }
            return journalItem.CurrentTransaction;
        }

        /// <summary>
        /// Walk along the current hierarchy tree adjusting if neccessary  each node
        /// that is missing the new System.Transaction.
        /// </summary>
        /// <param name="currentEntityTransactionScope"></param>
        public static void AdjustEntityTransactionScopesWithNewTransaction(EntityTransactionScope currentEntityTransactionScope)
        {
            if (currentEntityTransactionScope == null)
            {
                throw new ArgumentNullException("currentEntityTransactionScope");
            }
            _log.Debug(
                "EntityTransactionScope InstanceId: '{0}'; EntityTransactionScopeStack Count: '{1}';",
                currentEntityTransactionScope.RuntimeId,
                _entityTransactionScopeJournalStack.Count);

            EntityTransactionScope visitingEntityTransactionScope = currentEntityTransactionScope;

            // Walks from the given scope up through its parents, giving each the current system
            // transaction, and stops at the first scope that is unregistered or already has a
            // transaction.
            while (visitingEntityTransactionScope != null)
            {
                EntityTransactionScopeJournalItem journalItem = FindEntityTransactionScopeJournalItem(visitingEntityTransactionScope);
                if (journalItem == null || journalItem.CurrentTransaction != null)
                {
                    // There is no journal entry or already a proper transaction
                    break;
                }

                RegisterTransactionForEntityTransactionScope(visitingEntityTransactionScope, Transaction.Current);

                visitingEntityTransactionScope = visitingEntityTransactionScope.Parent;
            }
        }

        /// <summary>
        /// Finds the journal entry for a given <see cref="EntityTransactionScope"/> instance.
        /// </summary>
        /// <param name="entityTransactionScope">The <see cref="EntityTransactionScope"/> instance.</param>
        /// <returns>The native found journal entry or null.</returns>
        private static EntityTransactionScopeJournalItem FindEntityTransactionScopeJournalItem(EntityTransactionScope entityTransactionScope)
        {
            foreach (EntityTransactionScopeJournalItem journalItem in EntityTransactionScopeStack)
            {
                // Reference equality on the scope; the topmost match wins if a scope was
                // registered twice.
                if (journalItem.EntityTransactionScope == entityTransactionScope)
                {
                    return journalItem;
                }
            }
            return null;
        }
    }
}
