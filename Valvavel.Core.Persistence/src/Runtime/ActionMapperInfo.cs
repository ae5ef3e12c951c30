using System;

namespace Valvavel.Core.Persistence.Runtime
{
    /// <summary>
    /// Represents information about how an action should be mapped.
    /// </summary>
    internal class ActionMapperInfo : ObjectMapperInfo
    {
        #region Constructor

        public ActionMapperInfo(Type entityType, IEntityContext context)
        {
            Read(entityType, context);
        }

        #endregion

        /// <summary>
        /// Reads the mapper and provider names for the given type from the action configuration of the entity context.
        /// </summary>
        private void Read(Type entityType, IEntityContext context)
        {
            if (entityType == null)
            {
                throw new ArgumentNullException("entityType");
            }

            // Only types that implement IAction are accepted. The check matches the interface by
            // its full name.
            if (entityType.GetInterface(typeof(IAction).FullName) == null)
            {
                throw new ArgumentException(VALVAVEL.Core.Persistence.v3._0.Resources.ExceptionResources.NotAnIAction, entityType.FullName);
            }

            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            // The cast requires the concrete EntityContext. Any other IEntityContext
            // implementation throws InvalidCastException.
            var actionConfig = ((EntityContext)context).GetActionConfiguration(entityType);
            if (actionConfig != null)
            {
                MapperTypeName = actionConfig.Mapper;
                DatabaseProviderName = actionConfig.Provider;
            }
        }
    }
}
