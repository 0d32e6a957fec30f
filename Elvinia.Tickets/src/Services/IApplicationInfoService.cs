/*
 * App identity values, plus actions that open the store details, fetch a store link or close the
 * app.
 */
using System.Threading.Tasks;

namespace Elvinia.Tickets.Services {
	public interface IApplicationInfoService {
		string BuildNumber { get; }
		string Version { get; }
		string ApplicationName { get; }
		string Id { get; }
		Task OpenAppStoreDetails ();
		void CloseApp ();

		Task<string> GetLinkToAppStore();
	}
}
