// Stand-in for the unserved package Acr.UserDialogs: dialogs stay in OpenDialogs until a device
// stand-in or a test presses one of their buttons (or the caller cancels or hides them).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public static class UserDialogs
    {
        /// <summary>
        /// On Android the real Instance needs UserDialogs.Init with an activity first; this stub's
        /// in-memory one works at once and draws nothing on a screen.
        /// </summary>
        public static IUserDialogs Instance { get; set; } = new UserDialogsImpl();
    }

    public enum DialogKind
    {
        Alert,
        Confirm,
        Loading,
        Toast
    }

    public class OpenDialog : IDisposable
    {
        private readonly UserDialogsImpl _owner;
        private readonly TaskCompletionSource<int> _result = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);

        internal OpenDialog(UserDialogsImpl owner, DialogKind kind, string title, string message, string[] buttons)
        {
            _owner = owner;
            Kind = kind;
            Title = title;
            Message = message;
            Buttons = buttons;
        }

        public DialogKind Kind { get; }
        public string Title { get; }
        public string Message { get; }
        public IReadOnlyList<string> Buttons { get; }

        /// <summary>
        /// Index of the pressed button; cancelled when the dialog is closed without one.
        /// </summary>
        public Task<int> Result => _result.Task;

        public void Press(string button)
        {
            var index = Buttons.ToList().IndexOf(button);
            if (index < 0)
                throw new ArgumentException($"The dialog has no button '{button}'.", nameof(button));
            _owner.Close(this);
            _result.TrySetResult(index);
        }

        public void Dispose()
        {
            _owner.Close(this);
            _result.TrySetCanceled();
        }
    }

    public class UserDialogsImpl : IUserDialogs
    {
        public const string DefaultOkText = "OK";
        public const string DefaultCancelText = "Cancel";

        private readonly List<OpenDialog> _openDialogs = new List<OpenDialog>();

        /// <summary>
        /// The dialogs on screen, oldest first.
        /// </summary>
        public IReadOnlyList<OpenDialog> OpenDialogs
        {
            get
            {
                lock (_openDialogs)
                    return _openDialogs.ToList();
            }
        }

        public OpenDialog Open(DialogKind kind, string title, string message, CancellationToken? cancelToken, params string[] buttons)
        {
            var dialog = new OpenDialog(this, kind, title, message, buttons);
            lock (_openDialogs)
                _openDialogs.Add(dialog);
            cancelToken?.Register(dialog.Dispose);
            return dialog;
        }

        internal void Close(OpenDialog dialog)
        {
            lock (_openDialogs)
                _openDialogs.Remove(dialog);
        }

        public virtual IDisposable Alert(string message, string title = null, string okText = null)
        {
            return Open(DialogKind.Alert, title, message, null, okText ?? DefaultOkText);
        }

        public virtual Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
        {
            return Open(DialogKind.Alert, title, message, cancelToken, okText ?? DefaultOkText).Result;
        }

        public virtual Task AlertAsync(AlertConfig config, CancellationToken? cancelToken = null)
        {
            return AlertAsync(config.Message, config.Title, null, cancelToken);
        }

        public virtual Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
        {
            return ConfirmAsync(new ConfirmConfig { Message = message, Title = title, OkText = okText, CancelText = cancelText }, cancelToken);
        }

        public virtual async Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null)
        {
            var dialog = Open(DialogKind.Confirm, config.Title, config.Message, cancelToken, config.OkText ?? DefaultOkText, config.CancelText ?? DefaultCancelText);
            var confirmed = await dialog.Result == 0;
            config.OnAction?.Invoke(confirmed);
            return confirmed;
        }

        public virtual void ShowLoading(string title = null, MaskType? maskType = null)
        {
            HideLoading();
            Open(DialogKind.Loading, title ?? ProgressDialogConfig.DefaultTitle, null, null);
        }

        public virtual void HideLoading()
        {
            CloseAll(DialogKind.Loading);
        }

        /// <summary>
        /// The real toast hides itself after its duration; this one stays in OpenDialogs until the
        /// next Toast call or until it is disposed.
        /// </summary>
        public virtual IDisposable Toast(string message)
        {
            CloseAll(DialogKind.Toast);
            return Open(DialogKind.Toast, null, message, null);
        }

        private void CloseAll(DialogKind kind)
        {
            foreach (var dialog in OpenDialogs.Where(d => d.Kind == kind))
                dialog.Dispose();
        }
    }
}
