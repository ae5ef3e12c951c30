using System;

namespace Valvavel.Core.Common.XmlMapper
{
	/// <summary>
	/// The default <see cref="IDeserializerServiceProvider"/>: it creates a new <see cref="TypeResolverService"/>
	/// and <see cref="TypeConverterService"/> for each deserializer.
	/// </summary>
	public class DeserializerServiceProvider : IDeserializerServiceProvider
	{
		/// <summary>
		/// Creates the service of the given type; null for a service it does not know.
		/// </summary>
		public Object GetDeserializerService(Type providerType)
		{
			if (providerType == typeof(ITypeResolverService))
			{
				return new TypeResolverService();
			}
			if (providerType == typeof(ITypeConverterService))
			{
				return new TypeConverterService();
			}
			return null;
		}
	}
}
