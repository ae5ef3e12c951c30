/*
 * Describes an extension namespace by its name, schema and handler.
 */
using System;

namespace Valvavel.Core.Components.Fragments.Config
{
	public class Namespace : IEquatable<Namespace>
	{
		private string _name;
		private string _schema;
		private string _handler;

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public string Schema
		{
			get { return _schema; }
			set { _schema = value; }
		}

		public string Handler
		{
			get { return _handler; }
			set { _handler = value; }
		}

		/// <summary>
		/// Name and Schema compare ignoring case, while Handler only needs to end with the other's
		/// handler, case-sensitively: "A.B.Handler" equals one whose handler is "Handler". A null
		/// argument gives false.
		/// </summary>
		public bool Equals(Namespace other)
		{
			if (other == null)
				return false;
			if (this.Name.Equals(other.Name, StringComparison.InvariantCultureIgnoreCase) &&
				this.Schema.Equals(other.Schema, StringComparison.InvariantCultureIgnoreCase) &&
				this.Handler.EndsWith(other.Handler, StringComparison.InvariantCulture))
				return true;
			else
				return false;
		}
	}
}
