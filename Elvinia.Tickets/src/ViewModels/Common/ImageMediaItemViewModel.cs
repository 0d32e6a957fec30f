/*
 * Base media item holding an image Url and an optional Command; both stay settable so derived
 * items or callers can replace them.
 */
using System.Windows.Input;

namespace Elvinia.Tickets.ViewModels.Common
{
    public class ImageMediaItemViewModel : IMediaItemViewModel
    {
        #region Properties

        public string Url { get; set; }

        public ICommand Command { get; set; }

        #endregion



        #region Constructor

        public ImageMediaItemViewModel(string url)
        {
            Url = url;
        }

        #endregion
    }
}
