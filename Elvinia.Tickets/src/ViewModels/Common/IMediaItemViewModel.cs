using System.Windows.Input;

namespace Elvinia.Tickets.ViewModels.Common
{
    /// <summary>
    /// An image or video of a media carousel, opened by its command.
    /// </summary>
    public interface IMediaItemViewModel
    {
        string Url { get; }

        ICommand Command { get; }
    }
}
