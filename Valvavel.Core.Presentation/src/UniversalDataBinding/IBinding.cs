/*
 * A named binding holding an arbitrary source object, both settable.
 */
namespace Valvavel.Core.Presentation.UniversalDataBinding
{
	public interface IBinding
	{
		string Name { get; set; }

		object Source { get; set; }
	}
}
