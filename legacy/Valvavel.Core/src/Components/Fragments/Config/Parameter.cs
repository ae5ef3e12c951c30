/*
 * A named configuration value that arrives as raw data and is converted on demand to the CLR type
 * named in Type. The conversion runs once and is cached until a different value is assigned.
 */
using System;
using Valvavel.Core.Common.XmlMapper;
using System.ComponentModel;

namespace Valvavel.Core.Components.Fragments.Config
{
  /// <summary>
  /// Summary description for Parameter.
  /// </summary>
  public class Parameter
  {
    private string _name;

    public string Name
    {
      set { _name = value; }
      get { return _name; }
    }

    private string _type;

    public string Type
    {
      set { _type = value;} 
      get { return _type; }
    }

    private object _value;

    public object Value
    {
      set 
      { 
        // The != here compares object references, so assigning a different object, even one with
        // equal text, clears the cached conversion.
        if (_value != value) 
        {
          _casted = false;
          _value = value; 
        }
      }
      get { return _value; }
    }

    public object CastedValue
    {
      get
      {
        Cast();
        return Value;
      }
    }

    [DeserializerReadOnly]
    private bool _casted;

    public void Cast()
    {
      if (!_casted)
      {
        // A missing or blank Type is rewritten to System.String, so an untyped parameter converts
        // to its own string form.
        if (Type == null || Type.Trim().Length == 0)
        {
          Type = "System.String";
        }

        TypeConverter converter = TypeDescriptor.GetConverter(System.Type.GetType(Type));
        if (converter == null)
        {
          throw new InvalidCastException("Could not convert Parameter");			
        }
        // Converts from the value's invariant string form. For example, Type "System.Int32" with
        // Value "42" becomes the int 42, and a null value stays null. Writing the field directly
        // keeps _casted from being reset by the Value setter.
        _value = _value == null ? null : converter.ConvertFromInvariantString(_value.ToString());
        _casted = true;
      }
		}
	}
}
