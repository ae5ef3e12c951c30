using System;

namespace Valvavel.Core.Persistence
{
    internal static class RelatedEntityLoader
    {
        #region public methods

        public static void LoadRelation(IEntity entity, string relationName)
        {
            LoadRelation(entity, entity.GetType(), relationName);
        }

        /// <summary>
        /// This method is called by the EntityAccessors. It forces the loading of relations and fills the
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="entityType"></param>
        /// <param name="relationName"></param>
        public static void LoadRelation(IEntity entity, Type entityType, string relationName)
        {
            // Skips loading when the relation is already cached, so repeated calls don't reload
            // it. The lookup uses a fresh RelationInfo, so hits depend on RelationInfo comparing
            // by name.
            if (
                entity.RelatedEntitiesCache.ContainsKey(new RelationInfo(relationName)) == false)
            // otherwise we have to call during deconstruction of the DB-Connection Close(); if relation is allready in cache we doesn't need to refresh it
            {
                // Reading the property triggers its loading. The returned value is discarded; only
                // the side effect of filling the cache matters.
                TypeHelper.GetProperty(entityType, relationName).GetValue(entity, null); // forece loading
            }
        }

        /// <summary>
        /// Forces EntityStorem to load all mapped relations for the specific entity.
        /// </summary>
        public static void LoadRelations(IEntity entity)
        {
            var my = entity.GetType();

            // Walks every relation configured for the entity's runtime type. The cast requires
            // Context to be a Runtime.EntityContext.
            foreach (Valvavel.Core.Persistence.Configuration.IRelationConfiguration rel in ((Runtime.EntityContext)entity.Context).GetEntityConfiguration(my).RelationList)
            {
                LoadRelation(entity, my, rel.Name);
            }
        }
        #endregion
    }
}
