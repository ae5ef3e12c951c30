/*
 * Holds descriptive fields of a fragment: friendly name, description, version, id, dependency
 * group, author, maintainer and company, each a string that starts empty rather than null.
 */
using Valvavel.Core.Common.XmlMapper;

namespace Valvavel.Core.Components.Fragments.Config
{
	public class Info
	{
		/// <summary>
		/// Unlike the string fields, ContainingFragment starts null until it is set.
		/// </summary>
		private FragmentDescription _containingFragment;

		[DeserializerReadOnly]
		public FragmentDescription ContainingFragment
		{
			get { return _containingFragment; }
			set { _containingFragment = value; }
		}

		private string _friendlyName = string.Empty;
		public string FriendlyName
		{
			get { return _friendlyName; }
			set { _friendlyName = value; }
		}

		private string _description = string.Empty;
		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}

		/// <summary>
		/// Version is kept as plain text; nothing here parses or compares it.
		/// </summary>
		private string _version = string.Empty;
		public string Version
		{
			get { return _version; }
			set { _version = value; }
		}

		private string _id = string.Empty;
		public string Id
		{
			get { return _id; }
			set { _id = value; }
		}

		private string _dependencyGroup = string.Empty;
		public string DependencyGroup
		{
			get { return _dependencyGroup; }
			set { _dependencyGroup = value; }
		}

		private string _author = string.Empty;
		public string Author
		{
			get { return _author; }
			set { _author = value; }
		}

		private string _maintainer = string.Empty;
		public string Maintainer
		{
			get { return _maintainer; }
			set { _maintainer = value; }
		}

		private string _company = string.Empty;
		public string Company
		{
			get { return _company; }
			set { _company = value; }
		}
	}
}
