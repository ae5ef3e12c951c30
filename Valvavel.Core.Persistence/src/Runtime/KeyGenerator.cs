/*
 * Base for key generators, holding the entity context and an optional provider name that is null
 * when the one-argument constructor is used. The before and after hooks do nothing and GetNewId
 * returns null unless a subclass overrides them.
 */
using System.Collections.Generic;
using Valvavel.Core.Persistence.Configuration;

namespace Valvavel.Core.Persistence.Runtime
{
	public abstract class KeyGenerator<T> : IKeyGenerator<T> where T : class, IEntity
	{
		private readonly IEntityContext _entityContext;
		private readonly string _provider;

		protected KeyGenerator( IEntityContext entityContext )
			: this( entityContext, null )
		{
		}

		protected KeyGenerator( IEntityContext entityContext, string provider )
		{
			_entityContext = entityContext;
			_provider = provider;
		}

		public IEntityContext Context
		{
			get { return _entityContext; }
		}

		public string Provider
		{
			get { return _provider; }
		}

		#region IKeyGenerator Members

		public virtual void OnBeforeGetNewId()
		{
		}

		public virtual void OnAfterGetNewId()
		{
		}

		public virtual IEntityHandle<T> GetNewId( T entity, IList<PropertyToColumnAssignmentConfiguration> primaryKeyList, string table )
		{
			return null;
		}

		#endregion
	}
}
