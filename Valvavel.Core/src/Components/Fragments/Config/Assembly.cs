/*
 * Holds one assembly entry of a fragment description: its name, a resource base name that starts
 * empty, and a link back to its containing fragment tagged DeserializerReadOnly.
 */
using Valvavel.Core.Common.XmlMapper;

namespace Valvavel.Core.Components.Fragments.Config
{
	public class Assembly
	{
		private FragmentDescription _containingFragment;

		[DeserializerReadOnly]
		public FragmentDescription ContainingFragment
		{
			get { return _containingFragment; }
			set { _containingFragment = value; }
		}

		private string _name;

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}


		private string _resourceBaseName = string.Empty;
		public string ResourceBaseName
		{
			get { return _resourceBaseName; }
			set { _resourceBaseName = value; }
		}
	}
}
