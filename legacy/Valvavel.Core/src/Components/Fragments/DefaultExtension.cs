/*
 * An Extension that carries its own collection of events, created empty with each instance and
 * never replaced, so Events is never null.
 */
using Valvavel.Core.Components.Fragments.Config;

namespace Valvavel.Core.Components.Fragments
{
  /// <summary>
  /// A default implementation for Extension
  /// </summary>
  public class DefaultExtension : Extension
  {
    public EventCollection Events
    {
      get
      {
        return this._events;
      }
    }

    private EventCollection _events = new EventCollection();
  }
}
