using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;

namespace Valvavel.Core.Persistence
{
  /// <summary>
  /// A handle object which is used to uniquely identify an data item.
  /// This class is the default implementation of <see cref="T:IEntityHandle`1"/>.
  /// </summary>
  /// <remarks>
  /// This class is immutable.
  /// </remarks>
  /// <typeparam name="TEntity">The type of data item.</typeparam>
  /// <seealso cref="T:IEntityHandle`1"/>
  [DebuggerDisplay("Value = {Value}, EntityType = {EntityType}")]
  public sealed class EntityHandle<TEntity> : EntityBaseHandle, IEntityHandle<TEntity>
    where TEntity : class, IEntity
  {
    private readonly object[] _objectIdList;

    /// <summary>
    /// Constructs the data item handle for the given data item.
    /// </summary>
    /// <param name="objectIdList">An array of values representing the primary key of the data item.</param>
    public EntityHandle(params object[] objectIdList)
      : this((IEntityContext)null, null, objectIdList)
    {
    }

    /// <summary>
    /// Constructs the data item handle for the given data item  and a database provider name.
    /// </summary>
    /// <param name="context">The data item context.</param>
    /// <param name="databaseProviderName">The name of the database provider.</param>
    /// <param name="objectIdList">An object representing the primary key of the data item.</param>
    [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
    public EntityHandle(IEntityContext context, string databaseProviderName, params object[] objectIdList)
      : base(context, databaseProviderName)
    {
      // The key values are kept in primary-key order. Equals and GetHashCode both depend on that
      // order.
      _objectIdList = objectIdList;
    }

    /// <summary>
    /// Returns a String that represents the current Object.
    /// </summary>
    /// <returns>
    /// A String that represents the current Object.
    /// </returns>
    [SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", MessageId = "System.Text.StringBuilder.Append(System.Object)")]
    public override string ToString()
    {
      var builder = new StringBuilder();
      // For keys 5 and "A" the result is "<TEntity full name>; System.Int32;5;System.String;A;".
      foreach (object id in _objectIdList)
      {
        builder.Append(id.GetType().ToString());
        builder.Append(";");
        builder.Append(id.ToString());
        builder.Append(";");
      }

      return String.Format(CultureInfo.InvariantCulture, "{0}; {1}", typeof(TEntity), builder);
    }

    /// <summary>
    /// Determines whether the specified object is equal to the current object.
    /// </summary>
    /// <returns>
    /// true if the specified object is equal to the current object; otherwise, false.
    /// </returns>
    /// <param name="obj">The object to compare with the current object. </param>
    public override bool Equals(object obj)
    {
      if (obj == null)
        return false;

      if (ReferenceEquals(this, obj))
        return true;

      // Only the exact runtime type matches, so handles for different TEntity types are never
      // equal.
      if (GetType() != obj.GetType())
        return false;

      object[] objectIdList = ((EntityHandle<TEntity>)obj).Value as object[];
      if (objectIdList == null)
        return false;

      if (objectIdList.Length != _objectIdList.Length)
        return false;

      for (int i = 0; i < _objectIdList.Length; i++)
      {
        // Elements are compared with Equals, so a boxed int 5 and a boxed long 5 are not equal.
        if (!_objectIdList[i].Equals(objectIdList[i]))
          return false;
      }

      // Matching key values are not enough on their own. The base class comparison must also
      // succeed.
      return base.Equals(obj);
    }

    /// <remarks>
    /// We define our own equality for EntityTestHandles to do comparisons on the content,
    /// not on instance references.
    /// </remarks>
    public static bool operator ==(EntityHandle<TEntity> left, EntityHandle<TEntity> right)
    {
      // The static object.Equals makes two null handles equal and a null handle unequal to a
      // non-null one, then defers to the Equals override.
      return Equals(left, right);
    }

    /// <remarks>
    /// We define our own inequality for EntityTestHandles to do comparisons on the content,
    /// not on instance references.
    /// </remarks>
    public static bool operator !=(EntityHandle<TEntity> left, EntityHandle<TEntity> right)
    {
      return !Equals(left, right);
    }

    /// <summary>
    /// Returns the hash code for this instance.
    /// </summary>
    /// <returns>
    /// A hash code for the current Object.
    /// </returns>
    public override int GetHashCode()
    {
      unchecked
      {
        // Only the keys feed the hash, and equal handles always have equal keys. For keys (1, 2):
        // 17*31+1 = 528, then 528*31+2 = 16370. Unchecked arithmetic lets large values wrap around
        // instead of throwing.
        int hash = 17;
        foreach (object id in _objectIdList)
          hash = hash * 31 + (id == null ? 0 : id.GetHashCode());
        return hash;
      }
    }
    
    #region IEntityHandle Interface Members

    /// <summary>
    /// Gets the type of the data item this handle represents.
    /// </summary>
    /// <value> 
    /// The data item type.
    /// </value>
    public Type EntityType
    {
      get { return typeof(TEntity); }
    }

    /// <summary>
    /// Gets the value of the primary key of the data item this handle represents.
    /// </summary>
    /// <value> 
    /// The data item object id.
    /// </value>
    public object Value
    {
      get { return _objectIdList; }
    }

    /// <summary>
    /// Gets the <see cref="object"/> value (readonly) at the specified index.
    /// </summary>
    /// <value> The value of the primary key at the given index.</value>
    public object this[int index]
    {
      get 
      { 
        // Only the upper bound is checked. A negative index surfaces as IndexOutOfRangeException
        // from the array. The PersistenceException thrown for a too-large index logs its message
        // when it is constructed.
        if (index >= _objectIdList.Length) 
          throw new PersistenceException(string.Format(CultureInfo.InvariantCulture, "The handle of type {0} has only {1} elements. There is no element at INDEX {2}.", GetType().ToString(), _objectIdList.Length, index)); 

        return _objectIdList[index]; 
      }
    }

    #endregion
  }
}
