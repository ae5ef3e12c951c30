/*
 * A list of parameters with lookup and bulk conversion. Every read goes through CastedValue, so
 * each conversion happens the first time a value is read here, and any conversion error surfaces
 * at that point.
 */
using System;
using System.Collections.Generic;

namespace Valvavel.Core.Components.Fragments.Config
{
  public class ParameterCollection : List<Parameter>
  {
    public object this[string name]
    {
      get { return GetByName(name, null); }
    }

    /// <summary>
    /// Returns the converted value of the first parameter whose Name matches exactly, or
    /// defaultValue when none does. The indexer passes null as the default.
    /// </summary>
    public object GetByName(string name, object defaultValue)
    {
      foreach (Parameter parameter in this)
      {
        if (parameter.Name == name)
        {
          return parameter.CastedValue;
        }
      }
      return defaultValue;
    }

    public IDictionary<string, object> ConvertToDictionary()
    {
      Dictionary<string, object> result = new Dictionary<string, object>(this.Count);

      foreach (Parameter parameter in this)
      {
        // The indexer assignment means a later parameter with the same name replaces an earlier
        // one instead of throwing.
        result[parameter.Name] = parameter.CastedValue;
      }

      return result;
    }

    public IEnumerable<object> ConvertToList()
    {
      List<object> result = new List<object>(this.Count);

      foreach (Parameter parameter in this)
      {
        result.Add(parameter.CastedValue);
      }

      return result;
    }

    /// <summary>
    /// Keeps the list order: ConvertToList walks the parameters in sequence, and the array is
    /// filled in that same order.
    /// </summary>
    public object[] ConvertToArray()
    {
      object[] result = new object[this.Count];
      int counter = 0;
      foreach (object parameter in this.ConvertToList())
      {
        result[counter++] = parameter;
      }
      return result;
    }

  }
}
