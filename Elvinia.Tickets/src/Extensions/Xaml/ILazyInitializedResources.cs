/*
 * Contract for resources whose setup is deferred until Initialize is called.
 */
namespace Elvinia.Tickets.Extensions.Xaml
{
	public interface ILazyInitializedResources
	{
		void Initialize();
	}
}
