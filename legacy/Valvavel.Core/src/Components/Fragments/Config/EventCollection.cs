/*
 * A list of events that adds lookup by name: the string indexer and GetByName both return the
 * first event whose Name matches exactly, or null when none does.
 */
using Valvavel.Core.Common.XmlMapper;
using Valvavel.Core.Components.Fragments.Config;
using System.Collections.Generic;

namespace Valvavel.Core.Components.Fragments.Config
{
  /// <summary>
  /// Summary description for Event.
  /// </summary>
  public class EventCollection : List<Event>
  {
    public Event this[string name]
    {
      get { return GetByName(name); }
    }

    public Event GetByName(string name)
    {
      foreach (Event evt in this)
      {
        if (evt.Name == name)
        {
          return evt;
        }
      }

      return null;
    }
  }
}
