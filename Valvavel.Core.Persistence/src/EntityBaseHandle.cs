using System.Diagnostics;

namespace Valvavel.Core.Persistence
{
    /// <summary>
    /// Handler of generic type, needed for TypeSafe Proxy-Rewrite
    /// 
    /// doesn't know the PK type
    /// </summary>
    [DebuggerDisplay("EntityContext = {_entityContext}, DatabaseProvider = {_databaseProviderName}")]
    public abstract class EntityBaseHandle
    {
        /// <summary>
        /// Both fields may be null. The key value lives in the derived handle; this base holds only
        /// the context and provider it belongs to.
        /// </summary>
        private IEntityContext _entityContext;
        private string _databaseProviderName;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="context"></param>
        /// <param name="databaseProviderName"></param>
        protected EntityBaseHandle(IEntityContext context, string databaseProviderName)
        {
            _entityContext = context; // could be null if DBConnection is also null
            _databaseProviderName = databaseProviderName; // could be null if DBConnection is also null
        }

        /// <summary>
        /// Returns the EntityContext, if specified
        /// </summary>
        public IEntityContext Context
        {
            get { return _entityContext; }
            internal set { _entityContext = value; }
        }

        /// <summary>
        /// Returns the DatabaseProvider, if specified
        /// </summary>
        public string DatabaseProviderName
        {
            get { return _databaseProviderName; }
            internal set { _databaseProviderName = value; }
        }

        #region Overrides of Object
        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <returns>
        /// true if the specified object  is equal to the current object; otherwise, false.
        /// </returns>
        /// <param name="obj">The object to compare with the current object. </param>
        public override bool Equals(object obj)
        {
            // Assumes obj is a non-null EntityBaseHandle. EntityHandle.Equals checks null and
            // exact type before delegating here.
            var right = (EntityBaseHandle)obj;

            if (!(right._databaseProviderName == _databaseProviderName))
                return false; // first test if database provider is same
            // Interface operands are compared by reference, so two distinct context instances are
            // unequal even with the same Name. The provider name above is compared by string
            // value.
            if (!(right._entityContext == _entityContext))
                return false;
            return true;
        }

        /// <summary>
        /// Serves as a hash function for a particular type. 
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion
    }
}
