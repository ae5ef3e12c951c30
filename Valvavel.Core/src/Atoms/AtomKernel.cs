/*
 * Provides one shared service container for atoms, formatters and storage providers. The private
 * constructor builds a Kernel that wraps the Castle IKernel from Realm.Default when one is
 * available and is standalone otherwise. Each mapping is registered as transient, so every
 * GetService call resolves a new instance.
 */
using System;
using Valvavel.Core.Common;

using Castle.Core;

namespace Valvavel.Core.Atoms
{
	public class AtomKernel
	{
		/// <summary>
		/// Evaluates to "XmlFormatterIAtomFormatter", the registration name of the default
		/// formatter.
		/// </summary>
		private readonly static String _xmlDefaultFormatterKey = "XmlFormatter" + typeof(IAtomFormatter).Name;

		private static readonly AtomKernel _singleton = new AtomKernel();

		Kernel _kernel;

		private AtomKernel()
		{
			InitKernel();
		}

		public static AtomKernel Instance
		{
			get
			{
				return _singleton;
			}
		}

		public T GetService<T>() where T : class
		{
			return _kernel.Resolve<T>();
		}

		[Obsolete("Use Resolve<T>() instead")]
		public T GetService<T>(String componentKey) where T : class
		{
			// Looks up by registration name; the cast throws if the component is not a T.
			return (T)_kernel[componentKey];
		}

		[Obsolete("Use Resolve(Type) instead")]
		public IAtom GetService(Type atomType)
		{
			return (IAtom)_kernel.Resolve(atomType);
		}

		public static String DefaultXmlFormatterKey
		{
			get
			{
				return _xmlDefaultFormatterKey;
			}
		}

		private void InitKernel()
		{
			var kernel = Valvavel.Core.Components.Realm.Default.TryGetKernel<Castle.MicroKernel.IKernel>(out Castle.MicroKernel.IKernel bsKernel)
			             	? new Kernel(bsKernel, InheritanceType.Default)
			             	: new Kernel();
			
			// The open generic IAtom<> maps to Atom<>, so any closed IAtom<T> resolves to Atom<T>,
			// while plain IAtom resolves to Atom<Object>.
			kernel.AddComponent(typeof (IAtom<>).Name, new [] { typeof (IAtom<>) }, typeof (Atom<>), LifestyleType.Transient);
			kernel.AddComponent(typeof (IAtom).Name, new [] { typeof (IAtom) }, typeof (Atom<Object>), LifestyleType.Transient);
			kernel.AddComponent(_xmlDefaultFormatterKey, new [] { typeof(IAtomFormatter) }, typeof (XmlAtomFormatter), LifestyleType.Transient);
			kernel.AddComponent(typeof (IFileAtomStorageProvider).Name, new [] { typeof(IFileAtomStorageProvider) }, typeof(IniFileAtomStorageProvider), LifestyleType.Transient);
			_kernel = kernel;
		}
	}
}
