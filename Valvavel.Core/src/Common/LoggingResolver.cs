using Castle.Core;
using Castle.MicroKernel;
using Castle.MicroKernel.Context;
using VALVAVEL.Core.Diagnostics.LoggingV4;

namespace Valvavel.Core.Common
{
    /// <summary>
    /// A sub resolver that resolves nothing itself: it writes each dependency the kernel looks up to the
    /// debug log, so the resolving of components can be followed.
    /// </summary>
    public class LoggingResolver : ISubDependencyResolver
    {
        public bool CanResolve(CreationContext context, ISubDependencyResolver contextHandlerResolver, ComponentModel model, DependencyModel dependency)
        {
            Log<LoggingResolver>.Debug("Resolving dependency '{0}' of type '{1}' for component '{2}'",
                dependency.DependencyKey, dependency.TargetItemType, model != null ? model.Name : null);
            return false;
        }

        public object Resolve(CreationContext context, ISubDependencyResolver contextHandlerResolver, ComponentModel model, DependencyModel dependency)
        {
            return null;
        }
    }
}
