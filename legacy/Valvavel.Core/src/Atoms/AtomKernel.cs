/*
 * Holds one shared container of atom components, built once when the class is first used. The
 * private constructor fills a Kernel, chained to the default realm's kernel when TryGetKernel
 * yields one. The GetService overloads then look components up in it by type or by key.
 */
using System;
using Valvavel.Core.Components;
using Valvavel.Core.Components.Model;

namespace Valvavel.Core.Atoms
{
	public class AtomKernel
	{
		#region Private

		private AtomKernel() {
			InitKernel();
		}

		private static readonly string _xmlDefaultFormatterKey = $"XmlFormatter{nameof(IAtomFormatter)}";

		/// <summary>
		/// Must stay below the key field, because static fields initialize in textual order and the
		/// constructor's InitKernel reads DefaultXmlFormatterKey, which would still be null if this
		/// line came first.
		/// </summary>
		private static readonly AtomKernel _singleton = new AtomKernel();

		private Kernel _kernel;

		#endregion Private

		#region Public

		public static AtomKernel Instance => _singleton;

		public T GetService<T>() where T : class => _kernel.GetService<T>();
		/// <summary>
		/// The indexer result is cast directly, so a component of another type raises
		/// InvalidCastException instead of returning null.
		/// </summary>
		public T GetService<T>(string componentKey) where T : class => (T)_kernel[componentKey];


		public IAtom GetService(Type atomType) => (IAtom)_kernel.GetService(atomType);

		#endregion Public

		#region Static Properties (1)

		public static string DefaultXmlFormatterKey =>  _xmlDefaultFormatterKey;
		#endregion Static Properties

		#region Private Methods (1)

		private void InitKernel() {
			IKernel parent;
			Kernel kernel = Realm.Default.TryGetKernel(out parent)
				? new Kernel(parent, InheritanceType.Default)
				: new Kernel();

			kernel.AddComponent(typeof(IAtom<>).Name, typeof(IAtom<>), typeof(Atom<>), LifestyleType.Transient);
			kernel.AddComponent(nameof(IAtom), typeof(IAtom), typeof(Atom<object>), LifestyleType.Transient);
			kernel.AddComponent(DefaultXmlFormatterKey, typeof(IAtomFormatter), typeof(XmlAtomFormatter), LifestyleType.Transient);
			kernel.AddComponent(nameof(IFileAtomStorageProvider), typeof(IFileAtomStorageProvider), typeof(IniFileAtomStorageProvider), LifestyleType.Transient);

			_kernel = kernel;
		}



		#endregion Private Methods
	}
}
