using System;
using System.Reflection;
using System.Security.Permissions;

using Castle.Core;
using Castle.DynamicProxy;
using Castle.MicroKernel;
using Castle.MicroKernel.ComponentActivator;
using Castle.MicroKernel.Context;
using VALVAVEL.Core.Diagnostics.LoggingV4;

namespace Valvavel.Core.Common.ComponentActivator
{
    /// <summary>
    /// This is the polished version of the basic activator. 
    /// It constructs the object and supplies all the dependecies via constructor or property injection (or both).
    /// It allows for subclasses to specilize in more specific tasks, such as resolving dependencies.
    /// </summary>
    /// <remarks>
    /// Creation instructions:
    /// <list>
    /// <item>It checks all the <see cref="ConstructorCandidate">constructor candidates</see>, 
    /// takes first one whose all dependencies are satisfied and uses it to create an instance.</item>
    /// <item>If component requires interceptors it is wrapped with <see cref="IProxyFactory.Create">proxy</see> adding them.</item>
    /// </list>
    /// Destruction instructions:
    /// <list>
    ///   <item>The decommission concerns of the component are applied.</item>
    /// </list>
    /// </remarks>
    /// <seealso cref="IComponentActivator"/>
    public class LegacyComponmentActivator : AbstractComponentActivator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LegacyComponmentActivator">ComponentActivator</see> class.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="kernel">The kernel.</param>
        /// <param name="onCreation">The on component instance created.</param>
        /// <param name="onDestruction">The on component instance released.</param>
        public LegacyComponmentActivator(ComponentModel model, IKernel kernel, ComponentInstanceDelegate onCreation,
            ComponentInstanceDelegate onDestruction)
            : base(model, kernel as IKernelInternal, onCreation, onDestruction)
        {}

        /// <summary>
        /// Order matters: properties are injected into the instance before commission concerns run,
        /// so those concerns see a fully wired component.
        /// </summary>
        protected sealed override Object InternalCreate(CreationContext context)
        {
            var instance = Instantiate(context);

            SetUpProperties(instance, context);

            ApplyCommissionConcerns(instance);
            return instance;
        }

        /// <summary>
        /// Destruction only applies decommission concerns; constructor arguments are not released
        /// here.
        /// </summary>
        protected override void InternalDestroy(Object instance)
        {
            ApplyDecommissionConcerns(instance);
        }

        /// <summary>
        /// Instantiates the component.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns></returns>
        /// <exception cref="ComponentActivatorException">
        /// is thrown when proxy creation throws an exception.
        /// </exception>
        /// <exception cref="ComponentActivatorException">
        /// is thrown when instance creation throws an exception.
        /// </exception>
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        protected virtual Object Instantiate(CreationContext context)
        {
            // Determine constructor to be used to build the component
            var constructor = SelectEligibleConstructor(context);

            // Resolve constructor dependencies 
            var arguments = CreateConstructorArguments(constructor, context);

            return CreateInstance(context, arguments);
        }

        /// <summary>
        /// Creates the actual component instance.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="arguments"></param>
        /// <returns></returns>
        protected virtual Object CreateInstance(CreationContext context, Object[] arguments)
        {
            Object instance = null;

            Type implementation = Model.Implementation;
            Boolean useProxy = Model.Interceptors.HasInterceptors;
            Boolean instanceNeeded = true;
            
            LogManager.GetCurrentClassLogger().Debug("LegacyComponmentActivator.CreateInstance '{0}' Proxy={1} Instance={2}", implementation.FullName, useProxy, instanceNeeded);

            // With interceptors, the proxy factory decides whether a real target object is needed;
            // if it is not, instance stays null and the proxy is built without one.
            if (useProxy)
            {
                    instanceNeeded = Kernel.ProxyFactory.RequiresTargetInstance(Kernel, Model);
            }

            if (instanceNeeded)
            {
                try
                {
                    instance = Activator.CreateInstance(implementation, arguments);
                }
                catch (Exception ex)
                {
                    // Any failure while constructing is rethrown wrapped with the implementation name and the model.
                    throw new ComponentActivatorException($"ComponentActivator: could not instantiate {Model.Implementation.FullName}", ex, Model);
                }
            }

            // The proxy wraps the target, which is null when none was needed, and the proxy is
            // what callers receive.
            if (useProxy)
            {
                try
                {
                    instance = Kernel.ProxyFactory.Create(Kernel, instance, Model, context, arguments);
                }
                catch (Exception ex)
                {
                    throw new ComponentActivatorException($"ComponentActivator: could not proxy {Model.Implementation.FullName}", ex, Model);
                }
            }

            return instance;
        }

        /// <summary>
        /// Picks the constructor to use. No candidates yields null, which
        /// CreateConstructorArguments turns into a null argument array. A single candidate is
        /// returned without checking whether its dependencies resolve.
        /// </summary>
        protected virtual ConstructorCandidate SelectEligibleConstructor(CreationContext context)
        {
            if (Model.Constructors.Count == 0)
            {
                return null;
            }

            if (Model.Constructors.Count == 1)
            {
                return Model.Constructors[0];
            }

            ConstructorCandidate winnerCandidate = null;

            // Each resolvable dependency scores 100, and each unresolvable one with a default
            // value scores 1. A three-parameter constructor where two resolve and one falls back
            // to its default scores 201.
            var winnerPoints = 0;
            foreach (var candidate in Model.Constructors)
            {
                int points;
                if (!CheckCtorCandidate(candidate, context, out points))
                {
                    continue;
                }

                // Ties keep the earlier candidate, because only a strictly higher score replaces
                // the winner.
                if (BestScoreSoFar(points, winnerPoints, winnerCandidate) == false)
                {
                    continue;
                }

                // A candidate whose every dependency resolves (score equals count times 100) wins
                // at once. A parameterless constructor also matches with 0 = 0 × 100, but only if
                // it is reached before any winner, since the strict comparison above skips it
                // otherwise.
                if (BestPossibleScore(candidate, points))
                {
                    return candidate;
                }

                winnerCandidate = candidate;
                winnerPoints = points;
            }

            // Reached only when every candidate had a dependency that neither resolves nor has a
            // default value.
            if (winnerCandidate == null)
            {
                throw new NoResolvableConstructorFoundException(Model.Implementation, Model);
            }

            return winnerCandidate;
        }

        private static Boolean BestScoreSoFar(Int32 candidatePoints, Int32 winnerPoints, ConstructorCandidate winnerCandidate)
        {
            return winnerCandidate == null || winnerPoints < candidatePoints;
        }

        private static Boolean BestPossibleScore(ConstructorCandidate candidate, Int32 candidatePoints)
        {
            return candidatePoints == (candidate.Dependencies.Length * 100);
        }

        /// <summary>
        /// Stops with false and zero points at the first dependency that neither resolves nor has a
        /// default value.
        /// </summary>
        private Boolean CheckCtorCandidate(ConstructorCandidate candidate, CreationContext context, out Int32 candidatePoints)
        {
            candidatePoints = 0;
            foreach (var dependency in candidate.Dependencies)
            {
                if (CanSatisfyDependency(context, dependency))
                {
                    candidatePoints += 100;
                    continue;
                }

                if (dependency.HasDefaultValue)
                {
                    candidatePoints += 1;
                    continue;
                }

                candidatePoints = 0;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Tests whether a dependency can be satisfied by the kernel.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="dependency"></param>
        /// <returns></returns>
        protected virtual bool CanSatisfyDependency(CreationContext context, DependencyModel dependency)
        {
            return Kernel.Resolver.CanResolve(context, context.Handler, Model, dependency);
        }

        /// <summary>
        /// Creates the constructor arguments for a given <see cref="ConstructorCandidate">constructor candidate</see>.
        /// </summary>
        /// <param name="constructor">The selected constructor.</param>
        /// <param name="context"></param>
        /// <returns>Arguments corresponding to the constructor.</returns>
        /// <exception cref="DependencyResolverException">is thrown when no handler can resolve a dependency.</exception>
        protected virtual object[] CreateConstructorArguments(ConstructorCandidate constructor, CreationContext context)
        {
            // A null array means no constructor arguments; both the no-constructor and the
            // parameterless case take this path.
            if(constructor == null)
            {
                return null;
            }
            var paramCount = constructor.Dependencies.Length;
            if (paramCount == 0)
            {
                return null;
            }
            var arguments = new object[paramCount];
            try
            {
                for (var i = 0; i < paramCount; i++)
                {
                    arguments[i] = Kernel.Resolver.Resolve(context, context.Handler, Model, constructor.Dependencies[i]);
                }
                return arguments;
            }
            catch
            {
                // Arguments already resolved are handed back to the kernel before the original
                // exception is rethrown unchanged.
                foreach (var argument in arguments)
                {
                    Kernel.ReleaseComponent(argument);
                }
                throw;
            }
        }

        /// <summary>
        /// Setters are invoked on the unproxied target, so property injection does not pass through
        /// interceptors.
        /// </summary>
        protected virtual void SetUpProperties(Object instance, CreationContext context)
        {
            instance = ProxyUtil.GetUnproxiedInstance(instance);
            var dependencyResolver = Kernel.Resolver;
            foreach (var property in Model.Properties)
            {
                var value = ObtainPropertyValue(context, property, dependencyResolver);
                // A null value leaves the property as the constructor set it.
                if (value != null)
                {
                    var setMethod = property.Property.GetSetMethod();
                    try
                    {
                        setMethod.Invoke(instance, new[] {value});
                    }
                    catch (Exception ex)
                    {
                        // Placeholders do not follow argument order: {1} is the type, {0} the
                        // property, {2} the model name, {3} the attribute name, {4} a newline.
                        var message = string.Format(
                            "Error setting property {1}.{0} in component {2}. See inner exception for more information.{4}" +
                            "If you don't want Windsor to set this property you can do it by either decorating it with {3} or via registration API.{4}" +
                            "Alternatively consider making the setter non-public.",
                            property.Property.Name, instance.GetType().Name, Model.Name, typeof (DoNotWireAttribute).Name,
                            Environment.NewLine);
                        throw new ComponentActivatorException(message, ex, Model);
                    }
                }
            }
        }

        /// <summary>
        /// Required dependencies are always resolved, and any failure propagates. Optional ones are
        /// tried only when CanResolve agrees; a failure then is logged as a warning and yields
        /// null.
        /// </summary>
        private object ObtainPropertyValue(CreationContext context, PropertySet property,
                                           IDependencyResolver dependencyResolver)
        {
            if (property.Dependency.IsOptional == false ||
                dependencyResolver.CanResolve(context, context.Handler, Model, property.Dependency))
            {
                try
                {
                    return dependencyResolver.Resolve(context, context.Handler, Model, property.Dependency);
                }
                catch (Exception ex)
                {
                    if (property.Dependency.IsOptional)
                    {
                        Kernel.Logger.Warn(
                            $"Exception when resolving optional dependency {property.Dependency} on component {Model.Name}.", ex);
                        return null;
                    }

                    throw;
                }
            }
            return null;
        }
    }
}
