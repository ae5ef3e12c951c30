/*
 * Builds a tree node around a fragment description, with a level number and a list of child nodes.
 * Constructing a node also links the fragment back to it, so each fragment can reach its node.
 */
using System.Collections.Generic;
using Valvavel.Core.Components.Fragments.Config;

namespace Valvavel.Core.Components.Fragments
{
    public class DependencyTree
    {
        private int _hierachyLevel;
        private FragmentDescription _fragment;
        private IList<DependencyTree> _dependentFragments = new List<DependencyTree>();


        public DependencyTree(FragmentDescription fragment)
        {
            Fragment = fragment;
            // A null fragment gives a node with no back-link; the guard keeps the constructor from
            // dereferencing null.
            if (fragment != null)
            {
                fragment.DependentFragments = this;
            }
        }

        public int HierachyLevel
        {
            get { return _hierachyLevel; }
            set { _hierachyLevel = value; }
        }

        public FragmentDescription Fragment
        {
            get { return _fragment; }
            // Setting Fragment later leaves the back-link made in the constructor unchanged.
            set { _fragment = value; }
        }

        public IList<DependencyTree> DependentFragments
        {
            get { return _dependentFragments; }
            set { _dependentFragments = value; }
        }
    }
}
