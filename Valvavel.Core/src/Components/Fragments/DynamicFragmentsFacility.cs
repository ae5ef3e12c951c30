/*
 * A Castle Windsor facility that, when the kernel initialises it, registers the fragment registry,
 * dynamic loader and config reader as named singletons. It then swaps the kernel's naming
 * subsystem for one that wraps the original together with the loader.
 */
using System;
using Castle.MicroKernel;
using Castle.Windsor;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems;
using Castle.MicroKernel.SubSystems.Naming;
using Castle.Core;
using Castle.MicroKernel.Facilities;
using VALVAVEL.Core.Diagnostics.LoggingV4;
using Valvavel.Core.Common.Fragments;
using Valvavel.Core.Common;

namespace Valvavel.Core.Components.Fragments
{
	/// <summary>
	/// Error is passed by reference, so a subscriber can change the value its caller sees.
	/// </summary>
	public delegate void DependencyUnsatisfiedDelegate(string[] keys, Type[] types, ref bool error);

	public class DynamicFragmentsFacility : AbstractFacility
	{
		protected override void Init()
		{

			Kernel.Register(Component.For<IRegistry>()
									.Named("DynamicFragments.Registry")
									.ImplementedBy<Valvavel.Core.Common.Fragments.Registry>()
									.LifestyleSingleton());
			Kernel.Register(Component.For<IDynamicLoader>()
									.Named("DynamicFragments.DynamicLoader")
									.ImplementedBy<DynamicLoader>()
									.LifestyleSingleton());
			Kernel.Register(Component.For<IConfigReader>()
									.Named("DynamicFragments.ConfigReader")
									.ImplementedBy<ConfigReader>()
									.LifestyleSingleton());


			// Resolving works only because the loader was registered just above; the cast yields
			// null if another implementation were registered under that name.
			DynamicLoader loader = Kernel.Resolve<IDynamicLoader>("DynamicFragments.DynamicLoader") as DynamicLoader;
			INamingSubSystem origNamingSubSystem = Kernel.GetSubSystem(SubSystemConstants.NamingKey) as INamingSubSystem;
			// Added under the same naming key, so the kernel uses the wrapper in place of the
			// original it holds.
			Kernel.AddSubSystem(SubSystemConstants.NamingKey, new DynamicNamingSubsystem(origNamingSubSystem, loader));
		}
	}
}
