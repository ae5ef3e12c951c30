using System;

namespace Valvavel.Core.Persistence
{
    /// <summary>
    /// The helper class for the Entity handle creation
    /// </summary>
    public static class EntityHandleHelper
    {
        /// <summary>
        /// Creates a new instance of the IEntityHandle including the specified parameters
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="primaryKey"></param>
        /// <returns></returns>
        public static IEntityHandle<T> CreateHandle<T>(object primaryKey) where T : class, IEntity
        {
            // The context and provider name are passed as nulls to the three-argument constructor.
            return (IEntityHandle<T>)Activator.CreateInstance(GetEntityHandleType<T>(primaryKey), primaryKey, null,null);
        }

        /// <summary>
        /// Creates a new instance of the IEntityHandle including the specified parameters
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="primaryKey"></param>
        /// <param name="context"></param>
        /// <param name="databaseProviderName"></param>
        /// <returns></returns>
        public static IEntityHandle<T> CreateHandle<T>(object primaryKey, IEntityContext context, string databaseProviderName) where T : class, IEntity
        {
            return (IEntityHandle<T>)Activator.CreateInstance(GetEntityHandleType<T>(primaryKey), primaryKey, context, databaseProviderName);
        }

        /// <summary>
        /// The key type is taken from primaryKey's runtime type, so a boxed long yields
        /// EntityHandle&lt;T, long&gt; even if the entity maps an int key. primaryKey must not be
        /// null.
        /// </summary>
        private static Type GetEntityHandleType<T>(object primaryKey) where T : class, IEntity
        {
            var typearray = new[] { typeof(T), primaryKey.GetType() };
            return typeof(EntityHandle<,>).MakeGenericType(typearray);
        }
    }
}
