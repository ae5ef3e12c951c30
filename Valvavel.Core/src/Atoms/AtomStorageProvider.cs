/*
 * Base for storage providers bound to the one atom given at construction. Dispose() calls
 * Dispose(true) and suppresses finalization, leaving resource release, Open and Close to
 * subclasses.
 */
using System;

namespace Valvavel.Core.Atoms
{
	abstract class AtomStorageProvider : IAtomStorageProvider
	{
		IAtom _atom;

		protected abstract void Dispose(Boolean disposing);
		public abstract void Close();
		public abstract void Open();
		protected AtomStorageProvider(IAtom atom)
		{
			_atom = atom;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public IAtom Atom
		{
			get
			{
				return _atom;
			}
		}
	}
}
