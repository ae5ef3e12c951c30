/*
 * Extends Castle's default naming subsystem so that a lookup by key or service first tries an
 * on-demand load through DynamicLoader. The constructor copies every handler from the previous
 * naming subsystem, so replacing it keeps existing registrations. GetHandler by key and
 * GetHandlers by service go through the overridden Contains, which loads a matching component
 * before the base lookup runs.
 */
using System;
using Castle.MicroKernel;
using Castle.MicroKernel.SubSystems.Naming;
using VALVAVEL.Core.Diagnostics;
using LoggingV4 = VALVAVEL.Core.Diagnostics.LoggingV4;

namespace Valvavel.Core.Components.Fragments
{
    internal class DynamicNamingSubsystem : DefaultNamingSubSystem
    {
        protected DynamicLoader m_Loader;

        public DynamicNamingSubsystem(INamingSubSystem oldNamingSystem, DynamicLoader loader)
        {
            if (loader == null)
                throw new ArgumentNullException("Must have a reference to DynamicLoader");

            m_Loader = loader;

            foreach (IHandler handler in oldNamingSystem.GetAllHandlers())
            {
                Register(handler);
            }
        }

        public override bool Contains(string key)
        {
            // A key counts as present if it is already registered or if a component with that key
            // loads. Loading registers the component, so GetHandler's base lookup then finds it.
            return base.Contains(key) || m_Loader.LoadComponentByKernelKey(key);
        }

        public override bool Contains(Type service)
        {
            if (service == null)
                return false;

            return base.Contains(service) || m_Loader.LoadComponentByTypeName(service.FullName);
        }

        public override IHandler GetHandler(string key)
        {
            if (!Contains(key))
                return null;
            return base.GetHandler(key);
        }

        public override IHandler[] GetHandlers(Type service)
        {
            if (service == null)
                throw new ArgumentNullException("service");

            if (!Contains(service))
            {
                // Even when nothing could be loaded, the base lookup still runs. Any error from it
                // is logged and becomes an empty array.
                LoggingV4.Log<DynamicNamingSubsystem>.Debug("Get Handler not found '{0}'", service.FullName);
                try
                {
                    return base.GetHandlers(service);
                }
                catch (Exception x)
                {
                    LoggingV4.Log<DynamicNamingSubsystem>.Warn(x, "Get Handler '{0}' error - use default - {1}", service.FullName, x.Message);
                }

                return new IHandler[] { };
            }

            return base.GetHandlers(service);
        }

        public override IHandler GetHandler(Type service)
        {
            if (service == null)
                throw new ArgumentNullException("service");

            // Unlike the other lookups, this overload does not try a dynamic load.
            return base.GetHandler(service);
        }
    }
}
