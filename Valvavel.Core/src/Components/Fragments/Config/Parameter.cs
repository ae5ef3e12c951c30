/*
 * Parameter holds a named value with a type name; CastedValue converts the raw value once to that
 * type through a TypeConverter and keeps the result until Value is assigned again.
 * ParameterCollection looks parameters up by name and turns them into a dictionary, list or array
 * of converted values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using Valvavel.Core.Common.XmlMapper;

namespace Valvavel.Core.Components.Fragments.Config
{
	public class Parameter
	{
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

		private object _value;

		public object Value
		{
			get { return _value; }
			set
			{
				// The object != test compares references, so assigning the same instance keeps the
				// cached conversion, while any other value clears _casted and the next read
				// converts again.
				if (_value != value)
				{
					_casted = false;
					_value = value;
				}
			}
		}

		[DeserializerReadOnly]
		private bool _casted;

		public object CastedValue
		{
			get
			{
				this.Cast();
				return this.Value;
			}
		}

		public void Cast()
		{
			if (!_casted)
			{
				// An empty or whitespace-only type becomes "System.String", and the Type property
				// itself is rewritten to that name.
				if (Type == null || Type.Trim().Length == 0)
				{
					Type = "System.String";
				}

				// System.Type.GetType needs a name it can resolve, such as "System.Int32" or an
				// assembly-qualified name.
				TypeConverter conv = TypeDescriptor.GetConverter(System.Type.GetType(Type));

				if (conv == null)
				{
					throw new InvalidCastException("Could not convert Parameter");
				}

				// The value goes through its invariant-culture string form, so "1.5" parses the
				// same in any locale; a null value stays null.
				_value = _value == null ? null : conv.ConvertFromInvariantString(_value.ToString());
				_casted = true;
			}
		}
	}

	public class ParameterCollection : List<Parameter>
	{
		public object this[string name]
		{
			get { return this.GetByName(name, null); }
		}

		/// <summary>
		/// The first parameter with a matching name wins; reading it converts it, which replaces
		/// that parameter's stored Value with the converted one.
		/// </summary>
		public object GetByName(string name, object defaultValue)
		{
			foreach (Parameter param in this)
			{
				if (param.Name == name)
				{
					return param.CastedValue;
				}
			}

			return defaultValue;
		}

		public IDictionary<string, object> ConvertToDictionary()
		{
			Dictionary<string, object> dic = new Dictionary<string, object>(this.Count);
			foreach (Parameter param in this)
			{
				// Assigning through the indexer means a later parameter with a duplicate name
				// overwrites an earlier one instead of throwing.
				dic[param.Name] = param.CastedValue;
			}
			return dic;
		}

		public IEnumerable<object> ConvertToList()
		{
			List<object> list = new List<object>(this.Count);
			foreach (Parameter param in this)
			{
				list.Add(param.CastedValue);
			}
			return list;
		}

		public object[] ConvertToArray()
		{
			object[] arr = new object[this.Count];
			int i = 0;
			foreach (object val in this.ConvertToList())
			{
				arr[i++] = val;
			}
			return arr;
		}
	}
}
