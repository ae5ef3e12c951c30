/*
 * Before resolving a component that still waits for dependencies, this handler checks them once
 * more. If the component is still not ready, it fails with a message that lists the missing
 * dependency types. Otherwise resolution falls through to the default handler.
 */
using System;
using Castle.MicroKernel;
using Castle.MicroKernel.Lifestyle;
using Castle.Core;
using Castle.MicroKernel.Handlers;
using Castle.MicroKernel.Context;

namespace Valvavel.Core.Components.Fragments
{
	class DynamicLoadHandler : DefaultHandler
	{
		public event DependencyUnsatisfiedDelegate DependencyUnsatisfied;

		public DynamicLoadHandler(ComponentModel model) : base(model) { }


		protected override object Resolve(CreationContext context, bool instanceRequired)
		{
			if (base.CurrentState == HandlerState.WaitingDependency)
			{
				// The state is read again after the check, because a true result alone does not
				// show the handler has left WaitingDependency.
				if (CanResolvePendingDependencies(context) == false || base.CurrentState == HandlerState.WaitingDependency)
				{
					//Yet not possible? --> Error
					{
						StringDependencyInspector strInspector = new StringDependencyInspector();
						this.ObtainDependencyDetails(strInspector);

						throw new HandlerException(String.Format("Can't create component as it has dependencies to be satisfied. {0}", strInspector.ToString()), null);
					}
				}
				
			}
			return base.Resolve(context, instanceRequired);
		}
	}
}
