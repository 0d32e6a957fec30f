/*
 * Backs a modal image gallery. Init takes a list of image URLs and the one to open, sets the
 * selected position, and CloseCommand pops the modal page.
 */
using BaseTools.Core.Utility;
using Elvinia.Tickets.Data.Models.Parameters;
using Elvinia.Tickets.ViewModels.Common;
using System.Windows.Input;
using Xamarin.Forms;

namespace Elvinia.Tickets.ViewModels
{
    public class ImageViewerViewModel : ViewModelBase
    {
        private string[] _items;
        private int _selectedIndex;

        public string[] Items
        {
            get => _items;
            set => SetProperty(ref _items, value);
        }

        public int SelectedIndex
        {
            get => _selectedIndex;
            set => SetProperty(ref _selectedIndex, value);
        }

        public ICommand CloseCommand { get; }

        public ImageViewerViewModel()
        {
            // Pops whatever modal page is on top of the application's navigation stack.
            CloseCommand = new ActionCommand(() => Application.Current.NavigationProxy.PopModalAsync());
        }

        public override void Init(object initData)
        {
            base.Init(initData);

            ImageViewerParameters param = (ImageViewerParameters)initData;

            Items = param.AllUrls;

            // If OpenUrl is not in the list, IndexOf returns -1 and the viewer opens at the first
            // image. If OpenUrl is third in the list, it opens at index 2.
            int openIndex = param.AllUrls.IndexOf(param.OpenUrl);
            SelectedIndex = openIndex > -1 ? openIndex : 0;
        }
    }
}
