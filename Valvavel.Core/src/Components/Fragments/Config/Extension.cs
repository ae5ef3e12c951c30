/*
 * Abstract base of an extension entry in a fragment: Point names the extension point it targets,
 * Parameters carries its settings, and ContainingFragment links back to its fragment.
 */
using Valvavel.Core.Common.XmlMapper;

namespace Valvavel.Core.Components.Fragments.Config
{
	public abstract class Extension
	{
		private FragmentDescription _containingFragment;

		[DeserializerReadOnly]
		public FragmentDescription ContainingFragment
		{
			get { return _containingFragment; }
			set { _containingFragment = value; }
		}

		private string _point;

		public string Point
		{
			get { return _point; }
			set { _point = value; }
		}

		private ParameterCollection _parameters = new ParameterCollection();
		public ParameterCollection Parameters
		{
			get { return _parameters; }
		}
	}
}
