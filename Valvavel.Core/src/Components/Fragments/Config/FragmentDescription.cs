/*
 * Root object of one fragment description: its info, assemblies, resource files, components,
 * dependencies, extension points and extensions, each list created empty and replaceable.
 * DescriptionFileUrl, DependentFragments and LoadState are tagged DeserializerReadOnly.
 */
using System.Collections.Generic;

using Valvavel.Core.Common.XmlMapper;

namespace Valvavel.Core.Components.Fragments.Config
{
	[System.Diagnostics.DebuggerDisplay("XmlFile = {DescriptionFileUrl}")]
	public class FragmentDescription
	{
		private string _descriptionFileUrl = string.Empty;

		[DeserializerReadOnly]
		public string DescriptionFileUrl
		{
			get { return _descriptionFileUrl; }
			set { _descriptionFileUrl = value; }
		}

		private Info _info = new Info();
		public Info Info
		{
			get { return _info; }
			set { _info = value; }
		}

		private IList<Assembly> _assemblies = new List<Assembly>();
		public IList<Assembly> Assemblies
		{
			get { return _assemblies; }
			set { _assemblies = value; }
		}

		/// <summary>
		/// ResourceFiles reuses the Assembly entry type, so each resource file also has a Name and
		/// a ResourceBaseName.
		/// </summary>
		private IList<Assembly> _resourceFiles = new List<Assembly>();
		public IList<Assembly> ResourceFiles
		{
			get { return _resourceFiles; }
			set { _resourceFiles = value; }
		}

		private IList<Component> _containedComponents = new List<Component>();
		public IList<Component> ContainedComponents
		{
			get { return _containedComponents; }
			set { _containedComponents = value; }
		}


		/// <summary>
		/// Holds IDependencyInfo items; Component implements this interface and is matched against
		/// such items through MatchesReference.
		/// </summary>
		private IList<IDependencyInfo> _dependencies = new List<IDependencyInfo>();
		public IList<IDependencyInfo> Dependencies
		{
			get { return _dependencies; }
			set { _dependencies = value; }
		}


		private DependencyTree _dependentFragments;
		[DeserializerReadOnly]
		public DependencyTree DependentFragments
		{
			get { return _dependentFragments; }
			set { _dependentFragments = value; }
		}

		private IList<ExtensionPoint> _extensionPoints = new List<ExtensionPoint>();
		public IList<ExtensionPoint> ExtensionPoints
		{
			get { return _extensionPoints; }
			set { _extensionPoints = value; }
		}

		private IList<Extension> _extensions = new List<Extension>();
		public IList<Extension> Extensions
		{
			get { return _extensions; }
			set { _extensions = value; }
		}

		private FragmentLoadState _loadState;
		[DeserializerReadOnly]
		public FragmentLoadState LoadState
		{
			get { return _loadState; }
			set { _loadState = value; }
		}

		/// <summary>
		/// Builds the DependentFragments tree around this instance, so a new description has a tree
		/// from the start unless it is later reassigned.
		/// </summary>
		public FragmentDescription()
		{
			this.DependentFragments = new DependencyTree(this);
		}
	}
}
