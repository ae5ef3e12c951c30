using System;
using Valvavel.Core.Components.Facilities;
using Valvavel.Core.Components.Handlers;
using Valvavel.Core.Components.Model;

namespace Valvavel.Core.Components.Fragments
{
	/// <summary>
	/// Simple abstraction for building handlers.
	/// </summary>
	[Serializable]
	class DynamicHandlerFactory : DefaultHandlerFactory
	{
		/// <summary>
		/// Constructs a DefaultHandlerFactory
		/// </summary>
		/// <param name="kernel"></param>
		public DynamicHandlerFactory(IKernel kernel) : 
			base(kernel)
		{
		}
		
		/// <summary>
		/// Delegate of <see cref="IHandlerFactory.DependencyUnsatisfied"/>
		/// event defined by <see cref="IHandlerFactory"/>.
		/// </summary>
		public event DependencyUnsatisfiedDelegate DependencyUnsatisfied;

		/// <see cref="IHandlerFactory.Create"/>
		public override IHandler Create(ComponentModel model)
		{
			// instantiate custom handler with the special dependency resolution event
			DynamicLoadHandler handler = new DynamicLoadHandler(model);
			// hook up the event
			handler.DependencyUnsatisfied += new DependencyUnsatisfiedDelegate(handler_DependencyUnsatisfied);
			// init required objects
			handler.Init(Kernel);
			// The handler is returned already initialised against the kernel, with its event
			// forwarding to this factory.
			return handler;
		}

		/// <summary>
		/// Called when a dependency couldn't be resolved. This functionality is used
		/// to invoke the <see cref="DynamicLoader"/>  to bring unavailable components
		/// online.
		/// </summary>
		/// <remarks>The implementation of this function only delegates the call to the
		/// <see cref="DependencyUnsatisfied"/> event.</remarks>
		/// <param name="keys">Dependency keys.</param>
		/// <param name="types">Dependency service types.</param>
		/// <param name="error">To be set to true if dependencies can't be satisfied.</param>
		protected void handler_DependencyUnsatisfied(string[] keys, Type[] types, ref bool error)
		{
			// Throws NullReferenceException if nothing has subscribed to the factory's event, so a
			// subscriber must be added before any handler resolves.
			this.DependencyUnsatisfied(keys, types, ref error);
		}
	}
}
