namespace Valvavel.Core.Persistence
{
	/// <summary>
	/// How an entity transaction saves its changes.
	/// </summary>
	public enum CompleteMode
	{
		/// <summary>Changes are written when the scope is disposed after Complete.</summary>
		SaveOnDispose = 0,
		/// <summary>Changes are handed up and written when the parent scope is disposed.</summary>
		SaveOnParentsDispose = 1,
		/// <summary>Changes were already written; nothing is saved anymore.</summary>
		DoNotSaveAnymore = 2,
		/// <summary>A rolled back child transaction marks its parents as aborted at once.</summary>
		Immediate = 3
	}

	/// <summary>
	/// Whether a scope joins the enclosing unit of work or starts a new one.
	/// </summary>
	public enum EntityTransactionScopeOption
	{
		Required = 0,
		RequiresNew = 1
	}

	/// <summary>
	/// Kind of lock a LockHandle stands for.
	/// </summary>
	public enum EntityLockType
	{
		EntityLock = 0
	}
	/// <summary>
	/// Connection string parts a provider translates into its own keys.
	/// </summary>
	public enum DatabaseParameter
	{
		ServerName,
		DatabaseName,
		DatabaseFile,
		DataSourceName,
		UserId,
		Password,
		ShortPassword,
		SslPassword,
		ConnectionPooling,
		ServerType
	}

	/// <summary>
	/// Which context files EntityContextManager.Initialize reads.
	/// </summary>
	public enum ContextFileInitMode
	{
		/// <summary>The configured default context files and the given ones.</summary>
		DefaultAndCustom = 0,
		/// <summary>Only the given context files.</summary>
		OnlyCustom = 1
	}
}
