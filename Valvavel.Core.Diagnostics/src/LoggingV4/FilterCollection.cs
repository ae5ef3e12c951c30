using System.Collections.ObjectModel;

namespace VALVAVEL.Core.Diagnostics.LoggingV4
{
    /// <summary>
    /// The filters a LoggingRule holds.
    /// </summary>
    public class FilterCollection : Collection<NLog.Filters.Filter>
    {
    }
}
