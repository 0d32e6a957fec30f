/*
 * Requests a store review for an app id, plus a flag saying whether this is supported.
 */
using System.Threading.Tasks;

namespace Elvinia.Tickets.Services
{
	public interface IStoreReviewService
	{
		bool IsSupported { get; }
		Task RequestReview(string appId);
	}
}
