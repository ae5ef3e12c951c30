/*
 * Builds atoms by reflection and links temporary atoms into their parents.
 */
using System;

namespace Valvavel.Core.Atoms
{
	static class AtomTypeHelper
	{
		public static IAtom CreateGenericAtom(Type innerType, String key, Object value, IAtom parent)
		{
			// MakeGenericType closes Atom<> over the runtime type, so Int32 gives Atom<Int32>, and
			// Activator picks the constructor that matches the arguments.
			return (IAtom)Activator.CreateInstance(typeof(Atom<>).MakeGenericType(innerType), new[] { key, value, parent });
		}

		public static IAtom CreateGenericAtom(Type innerType, String key, IAtom parent)
		{
			return (IAtom)Activator.CreateInstance(typeof(Atom<>).MakeGenericType(innerType), new Object[] { key, parent });
		}

		public static IAtom CreateEmptyAtom(String key, IAtom parent)
		{
			return new Atom<Object>(key, new AtomValue<Object>(parent), (Atom)parent);
		}

		/// <summary>
		/// Walks from startAtom to the root, adding each atom to its parent's children when its key
		/// is missing there; keys already present are left as they are.
		/// </summary>
		public static void AddParentChildRelationForTemporaryAtoms(IAtom startAtom)
		{
			var currentChild = startAtom;
			var currentParent = startAtom.Parent;
			while (currentParent != null)
			{
				if (!currentParent.Atoms.ContainsKey(currentChild.Key))
				{
					currentParent.Atoms.Add(currentChild.Key, currentChild);
				}
				currentParent = currentParent.Parent;
				currentChild = currentChild.Parent;
			}
		}
	}
}
