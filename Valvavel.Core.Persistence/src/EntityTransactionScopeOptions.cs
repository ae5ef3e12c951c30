using System;
using System.Transactions;

namespace Valvavel.Core.Persistence
{
	/// <summary>
	/// Options of an EntityTransactionScope: when its system transaction is created and with which settings.
	/// </summary>
	public class EntityTransactionScopeOptions
	{
		public TransactionCreationMode TransactionCreationMode { get; set; }

		public TransactionOptions? SystemTransactionOptions { get; set; }

		public TimeSpan? SystemTransactionScopeTimeout { get; set; }
	}
}
