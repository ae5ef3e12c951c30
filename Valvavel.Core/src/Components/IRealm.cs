/*
 * Contract for storing and retrieving one shared instance per generic type argument.
 */
namespace Valvavel.Core.Components
{
	public interface IRealm
	{
		void RegisterKernel<T>(T instance) where T : class;
		void RevokeKernelRegistration<T>() where T : class;
		T GetKernel<T>() where T : class;
		bool TryGetKernel<T>(out T instance) where T : class;
	}
}
