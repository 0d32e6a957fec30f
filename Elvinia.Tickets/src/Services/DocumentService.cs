/*
 * Fetches a remote file and hands it to the platform to open. The data service turns a stored path
 * into a URL, and the file is downloaded into the system temp folder under its own file name. The
 * file service then opens that local copy. A download failure surfaces as a WebException and an
 * open failure as a FileNotFoundException, neither carrying an inner exception.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Elvinia.Tickets.Data.Services;

namespace Elvinia.Tickets.Services
{
    public class DocumentService : IDocumentService
    {
        protected readonly IElviniaDataService DataService;
        protected readonly IFileService FileService;

        public DocumentService(
            IElviniaDataService dataService,
            IFileService fileService)
        {
            DataService = dataService;
            FileService = fileService;
        }

        public async Task DownloadFileAndOpen(string path)
        {
            string url = DataService.GetFileUrl(path);
            var newPath = await DownloadFileAndSave(url, path);
            try
            {
                FileService.OpenFile(newPath);
            }
            catch (Exception)
            {
                throw new FileNotFoundException();
            }
        }

        private async Task<string> DownloadFileAndSave(string url, string filePath)
        {
            var tempDir = Path.GetTempPath();
            var tempFile = Path.GetFileName(filePath);
            // A path ending in a separator has an empty file name, so a random GUID with a .pdf
            // extension is used, e.g. "docs/" becomes "<guid>.pdf".
            if (string.IsNullOrEmpty(tempFile))
                tempFile = Guid.NewGuid() + ".pdf";
            var tempFilePath = Path.Combine(tempDir, tempFile);

            try
            {
                WebClient client = new WebClient();
                await client.DownloadFileTaskAsync(url, tempFilePath);
            }
            catch(Exception)
            {
                throw new WebException();
            }
            return tempFilePath;
        }
    }
}
