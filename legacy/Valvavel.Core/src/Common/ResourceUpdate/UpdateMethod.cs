namespace Valvavel.Core.Common.ResourceUpdate {
    /// <summary>
    /// Delegate Definition für den Methodenaufruf des Assemblies.
    /// </summary>
    public delegate void UpdateMethod();
}
