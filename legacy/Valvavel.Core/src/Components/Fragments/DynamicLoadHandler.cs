using System;
using System.Globalization;
using Valvavel.Core.Components.Facilities;
using Valvavel.Core.Components.Handlers;
using Valvavel.Core.Components.Lifestyle;

namespace Valvavel.Core.Components.Fragments
{
	/// <summary>
	/// Implementation of the <see cref="IHandler"/> 
	/// interface that accesses component configurations
	/// on-demand to load components.
	/// </summary>
	internal class DynamicLoadHandler : DefaultHandler
	{
		#region Public Interface IHandler

		/// <summary>
		/// Delegate of <see cref="IHandler.DependencyUnsatisfied"/>
		/// event defined by <see cref="IHandler"/>.
		/// </summary>
		public event DependencyUnsatisfiedDelegate DependencyUnsatisfied;

		#endregion

		/// <summary>
		/// Constructs a DefaultHandler
		/// </summary>
		/// <param name="model">provide the component model related to that handler</param>
		public DynamicLoadHandler(Model.ComponentModel model) : 
			base(model)
		{
		}

		#region Public Route

		/// <see cref="IHandler.Resolve"/>.
		public override object Resolve(CreationContext context)
		{
			// Only a handler still waiting on dependencies triggers a dynamic load; ready handlers
			// go straight to the lifestyle manager.
			if (CurrentState == HandlerState.WaitingDependency)
			{
				int index = 0;
				// Every service type this handler still waits on, copied into an array for the
				// event.
				Type[] services = new Type[DependenciesByService.Count];
				foreach(Type t in DependenciesByService.Keys)
				{
					services[index++] = t;
				}

				bool error = false;
				// hack a place to dynamically load components
				DependencyUnsatisfied(new string[0], services, ref error);
				// Even without a reported error, the load may have left dependencies unresolved,
				// so the state is checked again.
				if (error || CurrentState == HandlerState.WaitingDependency)
				{
					string message = string.Format(CultureInfo.InvariantCulture,
						"Can't create component as it has dependencies to be satisfied. {0}", 
						ObtainDependencyDetails(null));

					throw new HandlerException(message);
				}
			}
			// Reached only when there were no missing dependencies or the dynamic load satisfied
			// them all.
			return LifesytleManager.Resolve(context);
		}
		#endregion
	}
}
