using System;
using System.Collections.Generic;
using Valvavel.Core.Persistence.Runtime;
using Valvavel.Core.Persistence.SqlQuery;

namespace Valvavel.Core.Persistence
{
	/// <summary>
	/// Accessor for the <see cref="IGenericQueryEntity"/> interface.
	/// </summary>
	public class GenericQueryEntityAccessor : GenericQueryEntityAccessor<GenericQueryEntity> {}

	/// <summary>
	/// Accessor for the <see cref="IGenericQueryEntity"/> interface.
	/// </summary>
	public class GenericQueryEntityAccessor<T> : ObjectAccessor<T> 
		where T : class, IGenericQueryEntity 
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="GenericQueryEntityAccessor{T}"/> class.
		/// </summary>
		public GenericQueryEntityAccessor() : this(null) { }


		/// <summary>
		/// Internal so outside callers can pass a context only through the obsolete facade; the
		/// public constructor passes null.
		/// </summary>
		internal GenericQueryEntityAccessor(IEntityContext context) : base(context) { }

		/// <summary>
		/// Fills a <see cref="IGenericQueryEntity"/> with the data 
		/// returned according to the specified query.
		/// </summary>
		/// <param name="query">A <see cref="ISelectQuery"/> indicating 
		/// which data to retrieve.</param>
		/// <param name="entity">The entity that has been loaded.</param>
		/// <returns>True if an entity has been found</returns>
		/// <exception cref="EntityAmbiguousFilterException">More than one entity was found according to the query.</exception>
		public bool TryLoadEntity(ISelectQuery query, out T entity) 
		{
			if (query == null) 
			{
				throw new ArgumentNullException("query");
			}

			return this.GetManager(query).TryLoadEntity(query, out entity);
		}

		/// <summary>
		/// Fills a <see cref="IGenericQueryEntity"/> with the data 
		/// returned according to the specified query.
		/// </summary>
		/// <param name="query">A <see cref="ISelectQuery"/> indicating 
		/// which data to retrieve.</param>
		/// <returns>The entity loaded.</returns>
		/// <exception cref="EntityNotFoundException">No entity was found according to the query.</exception>
		/// <exception cref="EntityAmbiguousFilterException">More than one entity was found according to the query.</exception>
		public T LoadEntity(ISelectQuery query) 
		{
			if (query == null) 
			{
				throw new ArgumentNullException("query");
			}

			return this.GetManager(query).LoadEntity(query);
		}

		/// <summary>
		/// Fills <see cref="IGenericQueryEntity"/> with the data 
		/// returned according to the specified query.
		/// </summary>
		/// <param name="query">A <see cref="ISelectQuery"/> indicating 
		/// which data to retrieve.</param>
		/// <returns>A reader of the loaded entities.</returns>
		public IQueryEntityCollection<T> GetEntityReader(ISelectQuery query) 
		{
			if (query == null) 
			{
				throw new ArgumentNullException("query");
			}

			return this.GetManager(query).GetEntityReader(query);
		}
		

		/// <summary>
		/// Fills a collection of <see cref="IGenericQueryEntity"/> with the data 
		/// returned according to the specified query.
		/// </summary>
		/// <param name="query">A <see cref="ISelectQuery"/> indicating 
		/// which data to retrieve.</param>
		/// <returns>A collection of entities loaded.</returns>
		public IList<T> LoadEntities(ISelectQuery query) 
		{
			// A fresh default collection is filled on each call; nothing is cached between calls.
			IList<T> entityCollection = CreateDefaultCollection();
			LoadEntities(entityCollection, query);
			return entityCollection;
		}

		/// <summary>
		/// Fills a collection of <see cref="IGenericQueryEntity"/> with the data 
		/// returned according to the specified query.
		/// </summary>
		/// <param name="entityCollection">A <see cref="ICollection{T}"/> to receive the data.</param>
		/// <param name="query">A <see cref="ISelectQuery"/> indicating which data to retrieve.</param>
		public void LoadEntities(ICollection<T> entityCollection, ISelectQuery query) 
		{
			if (entityCollection == null) 
			{
				throw new ArgumentNullException("entityCollection");
			}
			if (query == null) 
			{
				throw new ArgumentNullException("query");
			}

			this.GetManager(query).LoadEntities(entityCollection, query);
		}

		/// <summary>
		/// Counts the number of entities <c>T</c>  according to the specified <see cref="IEntityQuery"/>. 
		/// </summary>
		/// <param name="query">Query to load the entities.</param>
		public int Count(ISelectQuery query) 
		{
			// No null check here, unlike the other methods; a null query goes straight to the
			// manager factory.
			return this.GetManager(query).Count(query);
		}
		
		/// <summary>
		/// Gets the entity manager that should be used for the specified <paramref name="query"/>.
		/// </summary>
		public IGenericQueryEntityManager<T> GetManager(ISelectQuery query)
		{
			// The manager is looked up on each call and chosen per query and context, so two
			// queries may use different managers.
			return PersistenceKernel.Instance.GetService<IGenericQueryEntityManagerFactory>().GetManager<T>(this.Context, query);
		}
	}
}
