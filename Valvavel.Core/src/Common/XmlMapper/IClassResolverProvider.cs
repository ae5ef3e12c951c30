using Valvavel.Core.Common.Serializer;

namespace Valvavel.Core.Common.XmlMapper
{
	/// <summary>
	/// Defines a contract to allow the creation of a specialized class resolver,
	/// being able to use the parsers state to create a respective resolver for this type
	/// of context.
	/// </summary>
	public interface IClassResolverProvider
	{
		/// <summary>
		/// Creates a new instance of the respective <see cref="IClassResolver"/>.
		/// </summary>
		/// <param name="context">The current parsing context.</param>
		/// <returns>The created <see cref="IClassResolver"/>.</returns>
		IClassResolver ProvideClassResolver(IParsingContext context);

		/// <summary>
		/// Used while serializing, when a serialization context is available instead of a parsing
		/// context.
		/// </summary>
		IClassResolver ProvideClassResolver(ISerializationContext context);
	}
}
