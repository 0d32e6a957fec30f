/*
 * One operation that opens the file at a given path.
 */
namespace Elvinia.Tickets.Services
{
	public interface IFileService
	{
		void OpenFile(string filePath);
	}
}
