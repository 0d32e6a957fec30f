/*
 * Lists legal documents fetched from the data service and opens one on request.
 * OpenDocumentCommand passes a document path to the document service, which downloads and opens it
 * while a loading indicator shows. Download and file-not-found failures become red snackbar
 * messages.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Data.Services;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.ViewModels.Common;
using Xamarin.Forms;

namespace Elvinia.Tickets.ViewModels.Info
{
  public class InfoLegalInfoViewModel : CollectionViewModel<Document>
  {
    protected readonly IDocumentService DocumentService;
    protected readonly IElviniaDataService DataService;
    protected readonly ISnackbarService SnackbarService;
    public ICommand OpenDocumentCommand { get; }

    public InfoLegalInfoViewModel(IDocumentService documentService, IElviniaDataService dataService, ISnackbarService snackbarService)
    {
      DocumentService = documentService;
      DataService = dataService;
      SnackbarService = snackbarService;

      // The command's string parameter is the document path given to OpenDocument.
      OpenDocumentCommand = new ActionCommand<string>(OpenDocument);
    }

    public override void Init(object initData)
    {
      base.Init(initData);
    }

    /// <summary>
    /// The collection request settings are not used, and the whole list comes from one call.
    /// </summary>
    public override async Task<System.Collections.Generic.ICollection<Document>> PerformRequest(CollectionRequestSettings request)
    {
      return await DataService.FetchLegalInfoDocuments();
    }

    /// <summary>
    /// OpenDocumentCommand implementation. Attempts to open a document.
    /// </summary>
    /// <param name="path">The path to the document.</param>
    private async Task OpenDocument(string path)
    {
      DialogsService.ShowLoading();
      // A WebException shows the download error text and a FileNotFoundException shows the open
      // error text. Both are caught, so the method still reaches the final HideLoading.
      try
      {
        await DocumentService.DownloadFileAndOpen(path);
      }
      catch (System.Net.WebException)
      {
        ShowErrorSnackbar(StringResources.DownloadFileError);
      }
      catch (System.IO.FileNotFoundException)
      {
        ShowErrorSnackbar(StringResources.OpenFileError);
      }

      DialogsService.HideLoading();
    }

    /// <summary>
    /// Show error snackbar message.
    /// </summary>
    /// <param name="message">Error message</param>
    private void ShowErrorSnackbar(string message)
    {
      // Hides loading before showing the message. OpenDocument calls HideLoading again afterwards,
      // so it runs twice on these error paths.
      DialogsService.HideLoading();
      SnackbarService.ShowSnackbar(message, App.MainRedColor, true);
    }
  }
}
