using System;

namespace Valvavel.Core.Common.XmlMapper
{
	/// <summary>
	/// Classes support this interface if they respond to a call to GetService().
	/// </summary>
	public interface IDeserializerServiceProvider
	{
		/// <summary>
		/// Gets a service by the given type.
		/// </summary>
		/// <param name="providerType">Type of service to retrieve.</param>
		Object GetDeserializerService(Type providerType);
	}
}
