/*
 * Works out the primary key value for an entity about to be stored, keeping any key the entity
 * already carries and generating one only when it is missing. GetNewId hands one-column keys to
 * GetNewIdForSingleKey and multi-column keys to GetNewIdForCompoundKey, which runs the
 * single-column logic once per column. Each column's value is read from the entity by reflection.
 * Strings must already be set, empty Guids get a fresh Guid, and zero or null numbers come either
 * from a database sequence or from the table's current maximum plus one. The result is wrapped in
 * an entity handle.
 */
namespace Valvavel.Core.Persistence.Runtime
{
    #region

    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Reflection;
    using Configuration;
    using VALVAVEL.Core.Persistence.v3._0.Resources;
    using SqlQuery;

    #endregion

    /// <summary>
    ///     Provides default algorithm for creating new primary keys
    /// </summary>
    /// <typeparam name="T">
    ///     Entity type
    /// </typeparam>
    internal class DefaultKeyGenerator<T> : KeyGenerator<T> where T : class, IEntity
    {
        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="DefaultKeyGenerator{T}" /> class.
        /// </summary>
        /// <param name="context">
        ///     <see cref="IEntityContext" />
        /// </param>
        /// <param name="dbProvider">
        ///     <see cref="DatabaseProvider" />
        /// </param>
        public DefaultKeyGenerator(IEntityContext context, DatabaseProvider dbProvider) : base(context) {
            _dbProvider = dbProvider;
        }

        #endregion

        #region Methods

        /// <summary>Creates new key handle</summary>
        /// <param name="entity">Entity</param>
        /// <param name="primaryKeyList">Primary key list</param>
        /// <param name="tableName">Entity table</param>
        /// <remarks>Supporting dynamic properties</remarks>
        /// <returns>
        ///     <see cref="IEntityHandle" />
        /// </returns>
        public override IEntityHandle<T> GetNewId(T entity, IList<PropertyToColumnAssignmentConfiguration> primaryKeyList
            , string tableName) {
            _ = entity ?? throw new ArgumentNullException(nameof(entity));

            _ = tableName ?? throw new ArgumentNullException(nameof(tableName));

            _ = _dbProvider ?? throw new InvalidOperationException(nameof(_dbProvider));

            // A key of two or more columns goes to the compound path and exactly one column goes
            // to the single path; an empty key list produces no handle and the method returns
            // null.
            var columnCount = primaryKeyList.Count;
            if (columnCount > 1) {
                return GetNewIdForCompoundKey(entity, primaryKeyList, tableName);
            }

            if (columnCount == 1) {
                return GetNewIdForSingleKey(entity, primaryKeyList[0], tableName);
            }

            return null;
        }

        private IEntityHandle<T> GetNewIdForSingleKey(T entity
            , PropertyToColumnAssignmentConfiguration assignment
            , string tableName) {
            // The configured property name is resolved on T itself, so the key must be a public
            // instance property of the entity type.
            var prop = typeof(T).GetProperty(assignment.Property);
            if (prop == null) {
                throw new KeyGeneratorException(
                    VALVAVEL.Core.Persistence.v3._0.Resources.ExceptionResources.PrimaryKeyNotFoundError);
            }

            var propType = prop.PropertyType;
            var value = prop.GetValue(entity, null);

            // String keys are never generated; a null value throws, and any non-null string is
            // wrapped unchanged.
            if (propType == typeof(string)) {
                if (value == null) {
                    throw new KeyGeneratorException(VALVAVEL.Core.Persistence.v3._0.Resources.ExceptionResources
                        .PrimaryKeyStringEmptyError);
                }

                return EntityHandleHelper.CreateHandle<T>(value);
            }

            // A Guid key counts as unset when it is null or Guid.Empty, and only then is it
            // replaced by a new random Guid.
            if (propType == typeof(Guid)) {
                if (value is null || (Guid)value == Guid.Empty) {
                    value = Guid.NewGuid();
                }

                return EntityHandleHelper.CreateHandle<T>(value);
            }

            // Every other type is treated as numeric, so Convert.ToInt64 must accept the value.
            // Only null or 0 triggers generation, and a value such as 17 is kept as it is. The
            // provider's UseIdentitySequence setting decides whether the number comes from a
            // sequence or from MAX plus one.
            if (value is null || Convert.ToInt64(value, CultureInfo.InvariantCulture) == 0) {
                // support for sequence based primary keys on databases
                if (_dbProvider.UseIdentitySequence) {
                    value = GetNextIdFromSequence(tableName);
                }
                else {
                    value = CreateNewId(assignment.Column, tableName);
                }
            }

            return EntityHandleHelper.CreateHandle<T>(value);
        }

        private IEntityHandle<T> GetNewIdForCompoundKey(
            T entity
            , IEnumerable<PropertyToColumnAssignmentConfiguration> primaryKeyList
            , string table) {
            // Each column is filled independently, so two numeric columns each get their own MAX
            // plus one, and the handle values keep the order of primaryKeyList.
            var identifiers = new List<object>();
            foreach (var assignment in primaryKeyList) {
                var handle = GetNewIdForSingleKey(entity, assignment, table);
                identifiers.Add(handle.Value);
            }

            return new EntityHandle<T>(identifiers.ToArray());
        }

        private object CreateNewId(string dbField, string table) {
            var query = new SelectQuery();
            query.FromClause.BaseTable = FromTerm.Table(table);
            // Builds a SELECT MAX(column) FROM table query and renders it with the provider's SQL
            // renderer, without column aliases.
            query.Columns.Add(new SelectColumn(dbField, FromTerm.Table(table), null, SqlAggregationFunction.Max));

            var renderer = _dbProvider.GetSqlRenderer(Context, ColumnAliasMode.None);
            using var cmd = _dbProvider.NewCommand();
            cmd.CommandText = renderer.RenderSelect(query);
            var curr = cmd.ExecuteScalar();
            // An empty table makes MAX return DBNull, whose string form is empty, so the first key
            // becomes the int 1.
            if (curr.ToString().Length == 0) {
                return 1;
            }

            // The increment is done in long and converted back to the scalar's runtime type, so an
            // Int32 maximum of 41 yields the Int32 42.
            return Convert.ChangeType(Convert.ToInt64(curr, CultureInfo.InvariantCulture) + 1, curr.GetType(),
                CultureInfo.InvariantCulture);
        }

        private object GetNextIdFromSequence(string tableName) {
            using var cmd = _dbProvider.NewCommand();
            try {
                // The provider supplies the database-specific statement that returns the next
                // sequence value for this table. Any failure is rethrown as a
                // KeyGeneratorException that names the table and keeps the original exception as
                // the inner one.
                cmd.CommandText = _dbProvider.GetIdentitySequenceStatement(tableName);

                return cmd.ExecuteScalar();
            }
            catch (Exception exc) {
                throw new KeyGeneratorException(
                    string.Format(CultureInfo.InvariantCulture
                        , "Error getting next value from sequence for table '{0}'.", tableName), exc);
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Supplies the commands, the SQL renderer and the sequence settings used by every
        /// generation path.
        /// </summary>
        private readonly DatabaseProvider _dbProvider;

        #endregion
    }
}
