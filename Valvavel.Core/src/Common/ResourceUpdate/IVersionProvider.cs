namespace Valvavel.Core.Common.ResourceUpdate
{
	/// <summary>
	/// Reports the version the stored resource currently has.
	/// </summary>
	public interface IVersionProvider
	{
		/// <summary>
		/// Gets the version of the resource.
		/// </summary>
		/// <returns>Returns the version.</returns>
		ResourceVersion GetVersion();
	}
}
