using System;
using System.Diagnostics;
using System.Globalization;

namespace Valvavel.Core.Persistence
{
    /// <summary>
    /// Type safe Handle of an Entity
    /// 
    /// knows the Entity type and the PK type
    /// 
    /// Two parameters with limitation TEntity class
    /// Use this in your code
    /// </summary>
    /// <typeparam name="TEntity">Entity Type</typeparam>
    /// <typeparam name="THandle">PrimaryKey Type</typeparam>
    [DebuggerDisplay("Value = {Value}, ValueType = {typeof(THandle)} EntityType = {EntityType}")]
    public sealed class EntityHandle<TEntity, THandle> : EntityBaseHandle, IEntityHandle<TEntity>
        where TEntity : class, IEntity
    {
        /// <summary>
        /// The primary key, fixed at construction.
        /// </summary>
        private readonly THandle _objectId;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="value">Primary Key</param>
        public EntityHandle(THandle value) : this(value, null, null){}

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="value"></param>
        /// <param name="context"></param>
        /// <param name="databaseProviderName"></param>
        public EntityHandle(THandle value, IEntityContext context, string databaseProviderName) : base(context, databaseProviderName)
        {
            _objectId = value;
        }

        #region Overrides of Object
        /// <summary>
        /// see <see cref="Object.ToString()"/>
        /// </summary>
        /// <returns>see <see cref="Object.ToString()"/></returns>
        public override string ToString()
        {
            // Example: a handle for Ns.Order with int key 5 gives "Ns.Order; System.Int32; 5".
            return String.Format(CultureInfo.InvariantCulture, "{0}; {1}; {2}", typeof(TEntity), typeof(THandle), Value);
        }

        /// <summary>
        /// see documentation at this class
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator ==(EntityHandle<TEntity, THandle> left, EntityHandle<TEntity, THandle> right)
        {
            // Object.Equals covers nulls: two null handles are equal, one null is unequal,
            // otherwise the instance Equals decides.
            return Object.Equals(left, right);
        }

        /// <summary>
        /// see documentation at this class
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator !=(EntityHandle<TEntity, THandle> left, EntityHandle<TEntity, THandle> right)
        {
            return !Object.Equals(left, right);
        }

        /// <summary>
        /// see documentation at this class
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, null))
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            // Exact runtime types must match, so handles differing in TEntity or key type are
            // never equal, even with the same key value.
            if (GetType() != obj.GetType())
                return false;

            // Keys compare with THandle's own Equals; after that, context and provider name must
            // match too.
            if (!Value.Equals(((EntityHandle<TEntity, THandle>)obj).Value))
                return false;

            return base.Equals(obj);
        }

        /// <summary>
        /// see <see cref="Object.ToString()"/>
        /// </summary>
        /// <returns>see <see cref="Object.ToString()"/></returns>
        public override int GetHashCode()
        {
            // The hash uses only the key, so handles that are equal under Equals always share a
            // hash code.
            return Value.GetHashCode();
        }
        #endregion

        #region implementation of IEntityHandle

        public Type EntityType
        {
            get { return typeof(TEntity); }
        }

        /// <summary>
        /// returns the primary key
        /// </summary>
        public THandle Value
        {
            get { return _objectId; }
        }

        /// <summary>
        /// Returns the key boxed as object for callers that only know the non-generic interface.
        /// </summary>
        object IEntityHandle.Value
        {
            get { return Value; }
        }

        /// <summary>
        /// Every index returns the same key; the index value is ignored.
        /// </summary>
        public object this[int index] // for backwards-compability for breaked change introduced with V3.5.5 -> entityHandleColection[0] expectes after parsing to IEntityHanlde and not to THandle
        {
            get { return _objectId; }
        }
        #endregion
    }
}
