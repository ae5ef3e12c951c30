namespace Valvavel.Core.Common.ResourceUpdate
{
	/// <summary>
	/// Represents a method that performs an update step.
	/// </summary>
	public delegate void UpdateMethod();
}
