/*
 * Shares text or an image file. Both calls return a bool, and their options are optional.
 */
using System.Threading.Tasks;

namespace Elvinia.Tickets.Services
{
	public interface ISharingService
	{
		Task<bool> Share (string text, SharingOptions options = null);
		Task<bool> ShareImage(string filePath, string description = null, SharingOptions options = null);
	}
}
