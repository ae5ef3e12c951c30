/*
 * Castle sub-dependency resolver that uses CanResolve only as a hook: it asks DynamicLoader to
 * load, by full type name, the component for each of the model's non-primitive dependencies, and
 * then declines, so the dependency is resolved by other means.
 */
using Valvavel.Core.Components.Fragments;
using Castle.Core;
using Castle.MicroKernel;
using Castle.MicroKernel.Context;
using System;

namespace Valvavel.Core.Common.Dynamics
{
    public class DynamicSubResolver : ISubDependencyResolver
    {
        private DynamicLoader dynamicLoader;

        public DynamicSubResolver(DynamicLoader dynamicLoader)
        {
            this.dynamicLoader = dynamicLoader;
        }


        public bool CanResolve(CreationContext context, ISubDependencyResolver contextHandlerResolver, ComponentModel model, DependencyModel dependency)
        {
            // Walks every dependency of the model, not only the one being asked about, so the same
            // type names can be loaded again on each call.
            foreach (var field in model.Dependencies)
            {
                if (!field.IsPrimitiveTypeDependency
                && !String.IsNullOrEmpty(field.TargetType.FullName))
                {
                    this.dynamicLoader.LoadComponentByTypeName(field.TargetType.FullName);
                }

            }


            // Returning false means the container does not pick this resolver to resolve the
            // dependency.
            return false;
        }

        public object Resolve(CreationContext context, ISubDependencyResolver contextHandlerResolver, ComponentModel model, DependencyModel dependency)
        {
            throw new NotImplementedException();
        }
    }
}
