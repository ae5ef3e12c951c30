using System;

namespace Valvavel.Core.Common.XmlMapper
{
	/// <summary>
	/// Marks a property or field that the deserializer neither reads nor writes.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
	public sealed class DeserializerReadOnlyAttribute : Attribute
	{
	}

	/// <summary>
	/// Names the <see cref="IClassResolver"/> type that resolves the child classes of a class or data member.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true, Inherited = true)]
	public sealed class ClassResolverAttribute : Attribute
	{
		private readonly Type _resolverType;

		public ClassResolverAttribute(Type resolverType)
		{
			_resolverType = resolverType;
		}

		public Type ResolverType
		{
			get { return _resolverType; }
		}
	}

	/// <summary>
	/// Names the <see cref="IClassResolverProvider"/> type that provides the class resolver of a class or data member.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true, Inherited = true)]
	public sealed class ClassResolverProviderAttribute : Attribute
	{
		private readonly Type _providerType;

		public ClassResolverProviderAttribute(Type providerType)
		{
			_providerType = providerType;
		}

		public Type ProviderType
		{
			get { return _providerType; }
		}
	}
}
