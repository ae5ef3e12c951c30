/*
 * Describes an extension point that a fragment declares, identified by Id and Namespace, with the
 * extensions attached to it kept in Extenders.
 */
using System;
using System.Collections.Generic;

using Valvavel.Core.Common.XmlMapper;

namespace Valvavel.Core.Components.Fragments.Config
{
	public class ExtensionPoint : IEquatable<ExtensionPoint>
	{
		private FragmentDescription _containingFragment;
		[DeserializerReadOnly]
		public FragmentDescription ContainingFragment
		{
			get { return _containingFragment; }
			set { _containingFragment = value; }
		}

		private string _id;
		public string Id
		{
			get { return _id; }
			set { _id = value; }
		}

		private string _namespace;
		public string Namespace
		{
			get { return _namespace; }
			set { _namespace = value; }
		}

		private IList<Extension> _extenders = new List<Extension>();
		[DeserializerReadOnly]
		public IList<Extension> Extenders
		{
			get { return _extenders; }
			set { _extenders = value; }
		}

		/// <summary>
		/// Two points are equal when Id and Namespace both match ignoring case, so "Main"/"ui"
		/// equals "main"/"UI"; a null argument gives false.
		/// </summary>
		public bool Equals(ExtensionPoint other)
		{
			if (other == null)
				return false;
			if (this.Id.Equals(other.Id, StringComparison.InvariantCultureIgnoreCase) && this.Namespace.Equals(other.Namespace, StringComparison.InvariantCultureIgnoreCase))
				return true;
			else
				return false;
		}
	}
}
