/*
 * A handler factory that builds a DynamicLoadHandler for each component model, initialises it with
 * the kernel, and relays unsatisfied-dependency events from those handlers through its own event.
 */
using System;
using Castle.Core;
using Castle.MicroKernel;
using Castle.MicroKernel.Handlers;
using Castle.MicroKernel.ComponentActivator;
using Castle.MicroKernel.LifecycleConcerns;

namespace Valvavel.Core.Components.Fragments
{
	[Serializable]
	class DynamicHandlerFactory : DefaultHandlerFactory
	{
		public event DependencyUnsatisfiedDelegate DependencyUnsatisfied;

		internal IKernelInternal Kernel { get; private set; }

		public DynamicHandlerFactory(IKernelInternal kernel) : base(kernel)
		{
			Kernel = kernel;
		}

		public override IHandler Create(Castle.Core.ComponentModel model)
		{
			DynamicLoadHandler handler = new DynamicLoadHandler(model);
			handler.DependencyUnsatisfied += new DependencyUnsatisfiedDelegate(handler_DependencyUnsatisfied);
			handler.Init(this.Kernel);
			return handler;
		}

		protected void handler_DependencyUnsatisfied(string[] keys, Type[] types, ref bool error)
		{
			// Error travels by reference, so a value set by this factory's subscribers reaches the
			// raising handler.
			DependencyUnsatisfied(keys, types, ref error);
		}
	}
}
