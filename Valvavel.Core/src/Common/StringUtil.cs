using System.Collections.Generic;
using System.Text;

namespace Valvavel.Core.Common
{
    /// <summary>
    /// String helpers.
    /// </summary>
    public static class StringUtil
    {
        /// <summary>
        /// Joins the non-empty values with the separator, e.g. ("a", null, "b") with " or " gives "a or b".
        /// </summary>
        public static string SmartJoin(string separator, IEnumerable<string> values)
        {
            var builder = new StringBuilder();
            foreach (string value in values)
            {
                if (string.IsNullOrEmpty(value)) continue;
                if (builder.Length > 0) builder.Append(separator);
                builder.Append(value);
            }
            return builder.ToString();
        }
    }
}
