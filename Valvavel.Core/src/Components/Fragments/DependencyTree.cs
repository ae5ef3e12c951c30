/*
 * A tree node that pairs one fragment description with the nodes of fragments depending on it and
 * with a hierarchy level; building a node links the description back to it.
 */
using System.Collections.Generic;
using Valvavel.Core.Components.Fragments.Config;

namespace Valvavel.Core.Components.Fragments
{
	public class DependencyTree
	{
		int _hierachyLevel;
		FragmentDescription _fragment;
		IList<DependencyTree> _dependentFragments = new List<DependencyTree>();

		public int HierachyLevel { get { return _hierachyLevel; } set { _hierachyLevel = value; } }
		public FragmentDescription Fragment { get { return _fragment; } set { _fragment = value; } }
		public IList<DependencyTree> DependentFragments { get { return _dependentFragments; } set { _dependentFragments = value; } }


		public DependencyTree(Valvavel.Core.Components.Fragments.Config.FragmentDescription fragment)
		{
			this.Fragment= fragment;
			if (fragment != null)
			{
				// Skipped for a null fragment, which leaves a node without a description.
				fragment.DependentFragments = this;
			}
		}
	}
}
