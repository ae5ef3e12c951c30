/*
 * Castle lazy component loader that registers components on demand from DynamicLoader
 * configuration. When the container asks for a service it cannot find, Load looks up that
 * service's component config in DynamicLoader. If the config exists and is not yet loaded, Load
 * marks it loaded and returns a registration built from its service and implementation types. In
 * every other case Load logs a message and returns null, which means nothing is registered.
 */
using Valvavel.Core.Components.Fragments;
using VALVAVEL.Core.Diagnostics.LoggingV4;
using Castle.Core;
using Castle.MicroKernel;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.Resolvers;
using System;
using Component = Valvavel.Core.Components.Fragments.Config.Component;

namespace Valvavel.Core.Common.Dynamics
{
    public class LazyDynamiclLoader : ILazyComponentLoader
    {
        private readonly static Logger _log = LogManager.GetCurrentClassLogger();

        private DynamicLoader _dynamicLoader;

        /// <summary>
        /// With this constructor _dynamicLoader stays null, so Load always takes the warning path
        /// and returns null.
        /// </summary>
        public LazyDynamiclLoader()
        {
        }

        public LazyDynamiclLoader(DynamicLoader dynamicLoader)
        {
            _dynamicLoader = dynamicLoader;
        }

        #region ILazyComponentLoader implementation

        ///<inheritdoc/>
        public IRegistration Load(string name, Type service, Arguments arguments)
        {
            if (service == null)
            {
                _log.Error("LazyDynamiclLoader.Load name={1} service=null (Fallback not registered, not found in DynamicLoader)", name);
                return null;
            }
            if (_dynamicLoader != null)
            {
                // Get returns null when DynamicLoader has no component config for the service.
                Component componentCfg = _dynamicLoader.Get(service);
                if (componentCfg == null)
                {
                    _log.Warn("LazyDynamiclLoader.Load name='{1}' service='{0}' (Fallback not registered, not found in DynamicLoader)", service.FullName, name);
                }
                else if (componentCfg.Loaded)
                {
                    _log.Warn("LazyDynamiclLoader.Load name='{1}' service='{0}' (Fallback not registered, allready register)", service.FullName, name);
                }
                else
                {
                    (Type serviceType, Type implType) = _dynamicLoader.GetTypes(componentCfg);
                    _log.Debug("LazyDynamiclLoader.Load service='{0}' (Fallback not registered, try reister)", service.FullName, name);
                    // The config is flagged before the registration is returned, so a later lookup
                    // for the same config takes the already-registered branch instead of
                    // registering it a second time.
                    componentCfg.Loaded = true;
                    return DynamicLoader.GetRegistration(componentCfg, serviceType, implType);
                }
            }
            else
            {
                _log.Warn("LazyDynamiclLoader.Load name='{1}' service='{0}' (Fallback not registered, unable to register)", service.FullName, name);
            }
            return null;
        }


        #endregion
    }
}
