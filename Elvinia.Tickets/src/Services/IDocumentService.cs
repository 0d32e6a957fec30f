/*
 * One async operation that downloads the file at a path and opens it.
 */
using System.Threading.Tasks;

namespace Elvinia.Tickets.Services {
	public interface IDocumentService {
		Task DownloadFileAndOpen(string path);
	}
}
