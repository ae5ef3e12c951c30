/*
 * Runs the persistence layer against several databases through EntityAccessor, EntityFacade and
 * transaction scopes. It covers create, load, change and delete, key generation, relations through
 * a foreign key and a join table, paging, rollback, optimistic locking, pessimistic locks from
 * LockingEntityTransactionScope, and the isolation level of PostgreSQL transactions. Each test
 * gets its context from Databases.Get and opens an EntityContextScope, and writes happen in an
 * EntityTransactionScope that is completed, mostly through Save. Since reads use Single, the
 * tables are expected to be empty when a test starts. Book is a hand-written entity with a
 * nullable column, used by the last test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valvavel.Core.Persistence;
using Valvavel.Core.Persistence.Runtime;
using Valvavel.Core.Persistence.SqlQuery;
using Valvavel.Examples.Persistence;
using Xunit;

namespace Persistence.Tests
{
    /// <summary>
    /// An entity with a nullable property (persistence/Entities/Book.xml).
    /// </summary>
    public class Book : IEntity, IEntityDataHandler
    {
        /// <summary>
        /// The data interface behind Book; Pages is nullable so that a NULL column can be stored
        /// and read.
        /// </summary>
        public interface IData : IEntityData
        {
            int Id { get; set; }
            int? Pages { get; set; }
        }

        private readonly IEntityContext _context;

        /// <summary>
        /// The constructor is protected, so the test gets books only from the accessor's New and
        /// loads.
        /// </summary>
        protected Book(IEntityContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Data holds the column values. Id and Pages go through it cast to IData, and Handle needs
        /// Data to implement IEntityHandleProvider as well.
        /// </summary>
        public IEntityData Data { get; set; }
        public IEntityHandle Handle { get { return ((IEntityHandleProvider)Data).Handle; } }
        public IEntityContext Context { get { return _context; } }
        /// <summary>
        /// Related collections, cached per relation.
        /// </summary>
        public IDictionary<IRelationInfo, IRelatedEntityCollection> RelatedEntitiesCache { get; } = new Dictionary<IRelationInfo, IRelatedEntityCollection>();

        public int Id
        {
            get { return ((IData)Data).Id; }
        }

        public int? Pages
        {
            get { return ((IData)Data).Pages; }
            set { ((IData)Data).Pages = value; }
        }

        /// <summary>
        /// Looks up the Book entity manager for this entity's context on every access.
        /// </summary>
        private IEntityManager<Book> Manager
        {
            get { return PersistenceKernel.Instance.GetService<IEntityManagerFactory>().GetManager<Book>(_context); }
        }
    }

    /// <summary>
    /// Entities through EntityAccessor on PostgreSQL and SQLite.
    /// </summary>
    public class EntityTests
    {
        /// <summary>
        /// Must run inside an open transaction scope; the new entity is saved with its name when
        /// that scope completes.
        /// </summary>
        private static Customer NewCustomer(EntityAccessor<Customer> accessor, string name)
        {
            Customer customer = accessor.New();
            customer.Name = name;
            return customer;
        }

        [Theory]
        [InlineData("SQLite")]
        [InlineData("Postgres")]
        [InlineData("Firebird")]
        public void Entities_are_created_loaded_saved_and_deleted(string database)
        {
            EntityContext context = Databases.Get(database);
            var accessor = new EntityAccessor<Customer>(context);
            int id;
            // Every load and save below runs inside this ambient context scope.
            using (new EntityContextScope(context))
            {
                using (var scope = new EntityTransactionScope(context))
                {
                    NewCustomer(accessor, "Alice");
                    // Complete marks the scope for commit; the rollback test shows that without it
                    // the insert is undone.
                    scope.Complete();
                }

                // Single needs exactly one customer, so the table must start empty.
                Customer loaded = accessor.LoadEntities().Single();
                // The key is set when the entity is saved and must be positive.
                id = loaded.Id;
                Assert.Equal("Alice", loaded.Name);
                Assert.True(id > 0);

                using (var scope = new EntityTransactionScope(context))
                {
                    // A change to a loaded entity inside a completed scope is saved; the facade
                    // loads it again by id to check.
                    loaded.Name = "Alicia";
                    scope.Complete();
                }
                Assert.Equal("Alicia", new EntityFacade<Customer>(context).LoadById(id).Name);

                using (var scope = new EntityTransactionScope(context))
                {
                    accessor.Delete(accessor.LoadById(id));
                    scope.Complete();
                }
                // Exists on a handle with the deleted id must be false.
                Assert.False(accessor.Exists(new EntityHandle<Customer>(id)));
            }
        }

        /// <summary>
        /// Runs change in a new transaction scope and commits it. If change throws, Complete is
        /// skipped and the scope is disposed without a commit.
        /// </summary>
        private static void Save(EntityContext context, Action change)
        {
            using (var scope = new EntityTransactionScope(context))
            {
                change();
                scope.Complete();
            }
        }

        [Theory]
        [InlineData("SQLite")]
        [InlineData("Postgres")]
        public void Keys_come_from_the_identity_statement_the_key_generator_or_the_entity_itself(string database)
        {
            EntityContext context = Databases.Get(database);
            var customers = new EntityAccessor<Customer>(context);
            var orders = new EntityAccessor<Order>(context);
            using (new EntityContextScope(context))
            {
                Customer first = null, second = null;
                Save(context, () => { first = NewCustomer(customers, "A"); second = NewCustomer(customers, "B"); });
                // Two customers saved in one scope get consecutive ids, for example 7 and 8.
                Assert.Equal(first.Id + 1, second.Id);

                Order o1 = null, o2 = null;
                Save(context, () =>
                {
                    o1 = orders.New(); o1.CustomerId = first.Id; o1.Article = "Pen";
                    o2 = orders.New(); o2.CustomerId = first.Id; o2.Article = "Ink";
                });
                // The two order ids are expected to be exactly 1 and 2.
                Assert.Equal(new[] { 1, 2 }, orders.LoadEntities().Select(o => o.Id).OrderBy(i => i).ToArray());
            }

            // A context of its own gets the ByPassKeyGenerator, which keeps the key the entity holds.
            EntityContext byPass = database == "SQLite"
                ? TestContext.Create("SQLiteByPass", "SQLite", ((DatabaseProvider)context.GetProviderInstance(null)).ConnectionString)
                : TestContext.Create("PostgresByPass", "PostgreSql", TestContext.PostgresConnectionString);
            // The ByPassKeyGenerator is registered only on the Order manager of the by-pass
            // context, so the first context keeps its own generator.
            PersistenceKernel.Instance.GetService<IEntityManagerFactory>().GetManager<Order>(byPass).RegisterKeyGenerator(new ByPassKeyGenerator<Order>(byPass));
            var byPassOrders = new EntityAccessor<Order>(byPass);
            using (new EntityContextScope(byPass))
            {
                // The entity sets Id = 42 itself, and the row is found again under 42.
                Save(byPass, () => { Order o = byPassOrders.New(); o.Id = 42; o.CustomerId = 1; o.Article = "Own key"; });
                Assert.Equal("Own key", byPassOrders.LoadById(42).Article);
            }
        }

        [Theory]
        [InlineData("SQLite")]
        [InlineData("Postgres")]
        public void Related_entities_are_saved_and_loaded_directly_and_through_the_join_table(string database)
        {
            EntityContext context = Databases.Get(database);
            var customers = new EntityAccessor<Customer>(context);
            var orders = new EntityAccessor<Order>(context);
            using (new EntityContextScope(context))
            {
                Customer customer = null;
                Save(context, () => customer = NewCustomer(customers, "Carl"));
                Save(context, () =>
                {
                    IList<Order> customerOrders = customer.Orders;
                    Order order = orders.New();
                    // Adding the new order to customer.Orders is expected to set its CustomerId,
                    // as the assert after the load shows.
                    customerOrders.Add(order);
                    order.Article = "Lamp";
                });
                Order lamp = orders.LoadEntities().Single();
                Assert.Equal(customer.Id, lamp.CustomerId);
                // Favorites goes through the join table; adding lamp must write exactly one
                // customer_favorite row, counted below.
                Save(context, () => customer.Favorites.Add(lamp));

                Customer reloaded = new EntityAccessor<Customer>(context).LoadById(customer.Id);
                Assert.Equal("Lamp", reloaded.Orders.Single().Article);
                Assert.Equal(lamp.Id, reloaded.Favorites.Single().Id);
                // Convert.ToInt64 accepts whatever integer type the provider returns for count(*).
                Assert.Equal(1L, Convert.ToInt64(Databases.Scalar(context, "select count(*) from customer_favorite")));
            }
        }

        [Theory]
        [InlineData("SQLite")]
        [InlineData("Postgres")]
        public void Entities_load_page_by_page(string database)
        {
            EntityContext context = Databases.Get(database);
            var customers = new EntityAccessor<Customer>(context);
            using (new EntityContextScope(context))
            {
                // Seven customers, C0 to C6, are saved in one scope.
                Save(context, () => { for (int i = 0; i < 7; i++) NewCustomer(customers, "C" + i); });

                var query = new EntityQuery();
                query.OrderByTerms.Add(OrderByDirection.Ascending, Customer.Fields.Name);
                // A page size of 3 over 7 rows gives 3 pages (3, 3 and 1 rows), while the
                // collection still lists all 7 in name order.
                IPagedEntityCollection<Customer> paged = customers.LoadEntities(query, 3);
                Assert.Equal(7, paged.Count);
                Assert.Equal(3, paged.PageCount);
                Assert.Equal(new[] { "C0", "C1", "C2", "C3", "C4", "C5", "C6" }, paged.Select(c => c.Name).ToArray());

                var pager = new EntityPager<Customer>(query, 3, customers);
                // Page numbers start at zero, so page 1 holds the fourth to sixth names.
                Assert.Equal(new[] { "C3", "C4", "C5" }, pager.LoadPage(1).Select(c => c.Name).ToArray());
                // The last page holds the one remaining row.
                Assert.Equal(new[] { "C6" }, pager.LastPage().Select(c => c.Name).ToArray());
            }
        }

        [Theory]
        [InlineData("SQLite")]
        [InlineData("Postgres")]
        public void A_scope_that_is_not_completed_rolls_back_and_writes_outside_a_scope_are_refused(string database)
        {
            EntityContext context = Databases.Get(database);
            var customers = new EntityAccessor<Customer>(context);
            using (new EntityContextScope(context))
            {
                Customer customer = null;
                Save(context, () => customer = NewCustomer(customers, "Dora"));
                // This scope is disposed without Complete, so both the rename and the new customer
                // are rolled back.
                using (new EntityTransactionScope(context))
                {
                    customer.Name = "Changed";
                    NewCustomer(customers, "Lost");
                }

                Assert.Equal("Dora", customers.LoadEntities().Single().Name);
                // The entity in memory also goes back to its saved name.
                Assert.Equal("Dora", customer.Name);
                // Setting a property with no open transaction scope throws
                // InvalidOperationException.
                Assert.Throws<InvalidOperationException>(() => customer.Name = "Outside");
            }
        }

        [Theory]
        [InlineData("SQLite")]
        [InlineData("Postgres")]
        public void Saving_over_a_newer_version_throws_an_optimistic_locking_exception(string database)
        {
            EntityContext context = Databases.Get(database);
            var customers = new EntityAccessor<Customer>(context);
            using (new EntityContextScope(context))
            {
                Customer customer = null;
                Save(context, () => customer = NewCustomer(customers, "Eve"));
                // Raising version outside the persistence layer leaves the entity in memory
                // holding an older version than its row.
                Databases.Execute(context, "update customer set version = version + 1");

                // ThrowsAny also accepts subclasses. The refused save leaves the row with its old
                // name.
                Assert.ThrowsAny<EntityOptimisticLockingException>(() => Save(context, () => customer.Name = "Stale"));
                Assert.Equal("Eve", customers.LoadById(customer.Id).Name);
            }
        }

        [Theory]
        [InlineData("SQLite")]
        [InlineData("Postgres")]
        public void A_second_lock_on_a_locked_entity_is_refused_with_its_lock_error_info(string database)
        {
            EntityContext context = Databases.Get(database);
            var customers = new EntityAccessor<Customer>(context);
            using (new EntityContextScope(context))
            {
                Customer customer = null;
                Save(context, () => customer = NewCustomer(customers, "Finn"));
                // Passing the entity to the constructor locks it for the scope's lifetime.
                using (var first = new LockingEntityTransactionScope(customer))
                {
                    Assert.True(first.IsLocked(customer));
                    Customer viaLockingAccessor = first.GetLockingAccessor<Customer>().LoadById(customer.Id);
                    Assert.Equal("Finn", viaLockingAccessor.Name);

                    // A second scope (on another thread) is refused the lock the first one holds.
                    LockException refused = null;
                    // The second attempt runs on another thread in its own EntityContextScope,
                    // with a 200 ms TimeSpan given to its scope.
                    var other = new System.Threading.Thread(() =>
                    {
                        using (new EntityContextScope(context))
                        {
                            try
                            {
                                using (var second = new LockingEntityTransactionScope(TimeSpan.FromMilliseconds(200)))
                                {
                                    second.Lock(customer);
                                }
                            }
                            catch (LockException e)
                            {
                                refused = e;
                            }
                        }
                    });
                    other.Start();
                    // Join waits for the thread, so refused is set before the asserts read it.
                    other.Join();
                    Assert.NotNull(refused);
                    // The error info gives ConflictingLock as the reason and holds exactly one
                    // lock info.
                    Assert.Equal(LockErrorReason.ConflictingLock, refused.LockErrorInfo.ErrorReason);
                    Assert.Single(refused.LockErrorInfo.LockInfos);
                }

                // After the first scope is disposed, the entity can be locked again.
                using (var again = new LockingEntityTransactionScope(customer))
                {
                    Assert.True(again.IsLocked(customer));
                }
            }
        }

        [Fact]
        public void Locking_an_entity_locks_the_entities_of_its_cascading_relations_only()
        {
            EntityContext context = Databases.Get("SQLite");
            // A separate context, so that turning on CascadeLocks for Orders affects only this
            // test.
            EntityContext cascading = TestContext.Create("SQLiteCascadeLocks", "SQLite", ((DatabaseProvider)context.GetProviderInstance(null)).ConnectionString);
            cascading.GetEntityConfiguration(typeof(Customer)).RelationList["Orders"].CascadeLocks = true;
            var customers = new EntityAccessor<Customer>(cascading);
            var orders = new EntityAccessor<Order>(cascading);
            using (new EntityContextScope(cascading))
            {
                Customer carl = null, dora = null;
                Order lamp = null, pen = null;
                Save(cascading, () => { carl = NewCustomer(customers, "Carl"); dora = NewCustomer(customers, "Dora"); });
                Save(cascading, () =>
                {
                    lamp = orders.New(); lamp.CustomerId = carl.Id; lamp.Article = "Lamp";
                    pen = orders.New(); pen.CustomerId = dora.Id; pen.Article = "Pen";
                });
                // pen belongs to dora and is only a favorite of carl.
                Save(cascading, () => carl.Favorites.Add(pen));

                using (var scope = new LockingEntityTransactionScope(carl))
                {
                    // carl's own order (lamp) is locked through the cascading Orders relation,
                    // while pen, reachable only through Favorites, is not locked.
                    Assert.True(scope.IsLocked(carl.Orders.Single()));
                    Assert.False(scope.IsLocked(pen));
                }
            }
        }

        [Theory]
        [InlineData("SQLite")]
        [InlineData("Postgres")]
        public void A_nested_scope_saves_with_its_outer_scope(string database)
        {
            EntityContext context = Databases.Get(database);
            var customers = new EntityAccessor<Customer>(context);
            using (new EntityContextScope(context))
            {
                using (var outer = new EntityTransactionScope(context))
                {
                    // The inner scope completes first; the row is expected only after the outer
                    // scope completes too.
                    using (var inner = new EntityTransactionScope(context))
                    {
                        NewCustomer(customers, "Gus");
                        inner.Complete();
                    }
                    outer.Complete();
                }

                Assert.Equal("Gus", customers.LoadEntities().Single().Name);
            }
        }

        /// <summary>
        /// Opens a scope with the given options and asks the database for the current transaction's
        /// isolation level; the query is PostgreSQL syntax.
        /// </summary>
        private static string IsolationInScope(EntityContext context, EntityTransactionScopeOptions options)
        {
            using (new EntityTransactionScope(context, options))
            {
                // The query runs inside the scope, so it sees the transaction that Immediate mode
                // opened.
                return Convert.ToString(Databases.Scalar(context, "show transaction_isolation"));
            }
        }

        [Fact]
        public void A_scope_with_a_timeout_runs_read_committed_on_PostgreSQL()
        {
            EntityContext context = Databases.Get("Postgres");
            using (new EntityContextScope(context))
            {
                // With only a timeout set, the level is expected to stay read committed.
                Assert.Equal("read committed", IsolationInScope(context, new EntityTransactionScopeOptions { TransactionCreationMode = TransactionCreationMode.Immediate, SystemTransactionScopeTimeout = TimeSpan.FromMinutes(1) }));
            }
        }

        [Fact]
        public void A_scope_with_its_own_isolation_level_does_not_change_it_for_later_scopes()
        {
            EntityContext context = Databases.Get("Postgres");
            using (new EntityContextScope(context))
            {
                var serializable = new System.Transactions.TransactionOptions { IsolationLevel = System.Transactions.IsolationLevel.Serializable };
                // Serializable is set in one scope; the next scope, without options, must be back
                // at read committed.
                Assert.Equal("serializable", IsolationInScope(context, new EntityTransactionScopeOptions { TransactionCreationMode = TransactionCreationMode.Immediate, SystemTransactionOptions = serializable }));
                Assert.Equal("read committed", IsolationInScope(context, new EntityTransactionScopeOptions { TransactionCreationMode = TransactionCreationMode.Immediate }));
            }
        }

        [Fact]
        public void A_scope_whose_constructor_lock_is_refused_releases_the_locks_it_took()
        {
            EntityContext context = Databases.Get("SQLite");
            string name = Guid.NewGuid().ToString();
            using (new EntityContextScope(context))
            {
                // These lock handles are not tied to an entity, and the GUID prefix keeps their
                // names apart from other runs.
                var free = new LockHandle(name + "-free", EntityLockType.EntityLock, null);
                var held = new LockHandle(name + "-held", EntityLockType.EntityLock, null);
                using (new LockingEntityTransactionScope(TimeSpan.FromMilliseconds(200), held))
                {
                    LockException refused = null;
                    var other = new System.Threading.Thread(() =>
                    {
                        using (new EntityContextScope(context))
                        {
                            try
                            {
                                // free is listed before held; the constructor throws on held, and
                                // the test later checks that free was not left locked.
                                new LockingEntityTransactionScope(TimeSpan.FromMilliseconds(200), free, held);
                            }
                            catch (LockException e)
                            {
                                refused = e;
                            }
                        }
                    });
                    other.Start();
                    other.Join();
                    Assert.NotNull(refused);
                }

                // Locking free here works only if the refused constructor released it.
                using (var again = new LockingEntityTransactionScope(TimeSpan.FromMilliseconds(200)))
                {
                    again.Lock(free);
                    Assert.True(again.IsLocked(free));
                }
            }
        }

        [Fact]
        public void Disposing_a_locking_scope_releases_the_dependent_locks()
        {
            EntityContext context = Databases.Get("SQLite");
            string name = Guid.NewGuid().ToString();
            using (new EntityContextScope(context))
            {
                var dependent = new LockHandle(name + "-dependent", EntityLockType.EntityLock, null);
                // Both locks share one dependent handle, and disposing the scope must release the
                // dependent lock too.
                using (new LockingEntityTransactionScope(TimeSpan.FromMilliseconds(200), new LockHandle(name + "-1", EntityLockType.EntityLock, new[] { dependent }), new LockHandle(name + "-2", EntityLockType.EntityLock, new[] { dependent })))
                {
                }

                // Locking dependent works only if it was released.
                using (var next = new LockingEntityTransactionScope(TimeSpan.FromMilliseconds(200)))
                {
                    next.Lock(dependent);
                    Assert.True(next.IsLocked(dependent));
                }
            }
        }

        [Fact]
        public void A_nullable_property_saves_and_loads_a_value_and_null_on_a_nullable_SQLite_column()
        {
            EntityContext context = Databases.Get("SQLite");
            // The table is created if missing and then emptied, so Single finds only this test's
            // row.
            Databases.Execute(context, "CREATE TABLE IF NOT EXISTS book (id INTEGER NOT NULL PRIMARY KEY, pages INTEGER); DELETE FROM book");
            var books = new EntityAccessor<Book>(context);
            using (new EntityContextScope(context))
            {
                Book book = null;
                // 112 is saved and read back through a new accessor; then null is saved and must
                // read back as null.
                Save(context, () => { book = books.New(); book.Pages = 112; });
                Assert.Equal(112, new EntityAccessor<Book>(context).LoadEntities().Single().Pages);
                Save(context, () => book.Pages = null);
                Assert.Null(new EntityAccessor<Book>(context).LoadEntities().Single().Pages);
            }
        }
    }
}
