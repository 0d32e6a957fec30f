// Stand-in for the unserved package Acr.UserDialogs: the dialog calls the app makes, and their configs.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        IDisposable Alert(string message, string title = null, string okText = null);

        Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);

        Task AlertAsync(AlertConfig config, CancellationToken? cancelToken = null);

        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);

        Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null);

        void ShowLoading(string title = null, MaskType? maskType = null);

        void HideLoading();

        IDisposable Toast(string message);
    }

    public enum MaskType
    {
        Black,
        Clear,
        None
    }

    /// <summary>
    /// The real AlertConfig also carries OkText and an OnAction callback; this stub keeps only the
    /// title and the message.
    /// </summary>
    public class AlertConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
    }

    public class ConfirmConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; }
        public string CancelText { get; set; }
        public Action<bool> OnAction { get; set; }
    }

    public class ProgressDialogConfig
    {
        public static string DefaultTitle { get; set; } = "Loading";
    }

    public static class UserDialogsExtensions
    {
        /// <summary>
        /// ShowLoading as the app calls it with the mask named clearMask.
        /// </summary>
        public static void ShowLoading(this IUserDialogs dialogs, string title = null, MaskType? clearMask = null)
        {
            dialogs.ShowLoading(title, clearMask);
        }
    }
}
