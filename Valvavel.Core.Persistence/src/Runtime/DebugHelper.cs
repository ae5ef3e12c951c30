using System.Data;
using System.Text;

namespace Valvavel.Core.Persistence.Runtime
{
    internal static class DebugHelper
    {
        /// <summary>
        /// The command text followed by one line per parameter: name = value.
        /// </summary>
        public static string GetParametersAsString(IDbCommand command)
        {
            var builder = new StringBuilder(command.CommandText);
            foreach (IDataParameter parameter in command.Parameters)
            {
                builder.AppendLine();
                builder.Append(parameter.ParameterName).Append(" = ").Append(parameter.Value);
            }
            return builder.ToString();
        }
    }
}
