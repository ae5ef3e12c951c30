/*
 * Describes a component declared in a fragment: its name, type, exposed services, parameters and
 * lifestyle, plus a Loaded flag and its containing fragment. Service is a view onto the first
 * entry of ExposedServices. MatchesReference lets a Component act as a dependency reference,
 * matched by the first of type, name or service that the reference sets.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Valvavel.Core.Common.XmlMapper;

namespace Valvavel.Core.Components.Fragments.Config
{
	[System.Diagnostics.DebuggerDisplay("name={Name}, type={Type}, service={Service}")]
	public class Component : IDependencyInfo
	{
		private FragmentDescription _containingFragment;

		[DeserializerReadOnly]
		public FragmentDescription ContainingFragment
		{
			get { return _containingFragment; }
			set { _containingFragment = value; }
		}

		private bool _loaded;

		[DeserializerReadOnly]
		public bool Loaded
		{
			get { return _loaded; }
			set { _loaded = value; }
		}

		private string _name;

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		private string _type;

		public string Type
		{
			get { return _type; }
			set { _type = value; }
		}

		/// <summary>
		/// Reading gives null on an empty list; setting replaces the first entry or adds one, so
		/// setting Service on an empty list yields a one-item list.
		/// </summary>
		public string Service
		{
			get
			{
				if (ExposedServices.Count > 0)
					return ExposedServices[0];
				return null;
			}
			set
			{
				if (ExposedServices.Count > 0)
					ExposedServices[0] = value;
				else
					ExposedServices.Add(value);
			}
		}

		private IList<string> _exposedServices = new List<string>();
		public IList<string> ExposedServices
		{
			get { return _exposedServices; }
			set { _exposedServices = value; }
		}

		private ParameterCollection _parameters = new ParameterCollection();
		public ParameterCollection Parameters
		{
			get { return _parameters; }
		}

		private ComponentLifestyle _lifestyle;
		public ComponentLifestyle Lifestyle
		{
			get { return _lifestyle; }
			set { _lifestyle = value; }
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "name={0}, type={1}, service={2}", Name, Type, Service);
		}

		public bool MatchesReference(IDependencyInfo refSpec)
		{
			Component component = refSpec as Component;
			if (component == null)
				return false;

			// Only the first non-empty field of the reference is compared: a reference with Type
			// "A" and Name "x" matches any component of type "A" whatever its name. A reference
			// that is not a Component gives false, and one with no type, name or service throws.
			if (!string.IsNullOrEmpty(component.Type))
				return this.Type == component.Type;
			
			if (!string.IsNullOrEmpty(component.Name))
				return this.Name == component.Name;
			
			if (!string.IsNullOrEmpty(component.Service))
				return this.ExposedServices.Contains(component.Service);
			
			throw new ArgumentException("Component reference does not contain a single reference", "refSpec");
		}
	}
}
