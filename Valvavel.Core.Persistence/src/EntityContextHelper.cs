/*
 * Checks that a given entity context has the same name as the context of the current
 * EntityContextScope, and throws otherwise.
 */
using VALVAVEL.Core.Persistence.v3._0.Resources;
using System.Globalization;
using System;

namespace Valvavel.Core.Persistence
{
    internal static class EntityContextHelper
    {
        public static void IsEqualToEntityContextScope(IEntityContext context)
        {
            // Only names are compared, ordinally, so a difference in case alone fails the check.
            if (context.Name != EntityContextScope.SafeCurrent.Name)
                throw new Valvavel.Core.Persistence.Configuration.InvalidEntityContextException(String.Format(CultureInfo.InvariantCulture, "The EntityContext must be '{0}' in this context, but it is '{1}'.", EntityContextScope.SafeCurrent.Name, context.Name));
        }
    }
}
