using System;
using System.Collections.Generic;
using Valvavel.Core.Persistence;
using Valvavel.Core.Persistence.Runtime;

namespace Valvavel.Examples.Persistence
{
    /// <summary>
    /// A customer (table customer, key from the database's identity). Orders are its orders
    /// (direct relation), Favorites the orders it marked (indirect, through customer_favorite).
    /// </summary>
    public class Customer : IEntity, IEntityDataHandler
    {
        /// <summary>
        /// The mapped values; the mapper generates the implementation.
        /// </summary>
        public interface IData : IEntityData
        {
            /// <summary>
            /// Id comes from the database identity.
            /// </summary>
            int Id { get; set; }
            string Name { get; set; }
            int Version { get; set; }
        }

        public static class Fields
        {
            public static readonly IFieldInfo Id = new FieldInfo(typeof(Customer), "Id");
            public static readonly IFieldInfo Name = new FieldInfo(typeof(Customer), "Name");
            public static readonly IFieldInfo Version = new FieldInfo(typeof(Customer), "Version");
        }

        public static readonly IRelationInfo OrdersRelation = new RelationInfo("Orders");
        public static readonly IRelationInfo FavoritesRelation = new RelationInfo("Favorites");

        private readonly IEntityContext _context;
        /// <summary>
        /// One cache per entity instance, keyed by relation.
        /// </summary>
        private readonly Dictionary<IRelationInfo, IRelatedEntityCollection> _relatedEntitiesCache = new Dictionary<IRelationInfo, IRelatedEntityCollection>();

        /// <summary>
        /// Entities are created by their accessor (New, Load), which opens the creation scope.
        /// </summary>
        protected Customer(IEntityContext context)
        {
            // Direct construction throws; only code running inside a creation scope, as
            // EntityAccessor New and Load provide, may build an entity.
            if (EntityCreationProcessScope.Current == null)
                throw new InvalidOperationException("Create entities with EntityAccessor<Customer>.New().");
            _context = context;
        }

        /// <summary>
        /// Set after construction. The properties below cast it to IData or IEntityHandleProvider
        /// and fail while it is unset or of another type.
        /// </summary>
        public IEntityData Data { get; set; }

        public IEntityHandle Handle
        {
            get { return ((IEntityHandleProvider)Data).Handle; }
        }

        public IEntityContext Context
        {
            get { return _context; }
        }

        public IDictionary<IRelationInfo, IRelatedEntityCollection> RelatedEntitiesCache
        {
            get { return _relatedEntitiesCache; }
        }

        public int Id
        {
            // The field properties keep no state of their own; reads and writes go straight to
            // Data.
            get { return ((IData)Data).Id; }
            set { ((IData)Data).Id = value; }
        }

        public string Name
        {
            get { return ((IData)Data).Name; }
            set { ((IData)Data).Name = value; }
        }

        public int Version
        {
            get { return ((IData)Data).Version; }
            set { ((IData)Data).Version = value; }
        }

        public IList<Order> Orders
        {
            // The collection comes from the entity manager on every access rather than from a
            // field.
            get { return Manager.GetRelatedEntityCollection<Order>(this, OrdersRelation); }
        }

        public IList<Order> Favorites
        {
            get { return Manager.GetRelatedEntityCollection<Order>(this, FavoritesRelation); }
        }

        private IEntityManager<Customer> Manager
        {
            // The manager is looked up on every access, always for this entity's context.
            get { return PersistenceKernel.Instance.GetService<IEntityManagerFactory>().GetManager<Customer>(_context); }
        }
    }
}
