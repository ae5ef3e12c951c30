namespace Valvavel.Core.Common.Dynamics {
    /// <summary>
    /// Dynamischer Proxy.
    /// </summary>
    public interface IDynamicProxy {
        /// <summary>
        /// Gibt zurück, ob es sich um einen Proxy handelt
        /// </summary>
        bool IsProxy { get; }

        /// <summary>
        /// Gibt das Orginalobjekt zurück.
        /// </summary>
        object Target { get; }

        /// <summary>
        /// Gibt das Delegate zur Methodenbehandlung zurück.
        /// </summary>
        InvocationDelegate Handler { get; }
    }
}
