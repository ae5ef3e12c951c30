using System.Reflection;

namespace Valvavel.Core.Common.Dynamics {
    /// <summary>
    /// Delegat, in den bei Methodenaufruf im Dynamischen Proxy verwiesen wird
    /// </summary>
    /// <param name="method">Aufgerufene Methode</param>
    /// <param name="parameters">Parameterliste</param>
    /// <returns>Dummy als Rückgabeaufruf</returns>
    public delegate object InvocationDelegate(MethodInfo method, object[] parameters);
}
