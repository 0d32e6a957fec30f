/*
 * Adds a three-button confirm to the dialogs implementation. Each path opens a dialog through
 * Open, awaits its result, casts it to ConfirmResult and passes it to the config's OnAction before
 * returning it. The IDisposable form starts that wait without awaiting it and returns the dialog,
 * so the caller can close it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;

namespace Elvinia.Tickets.Services
{
    public class DroidUserDialogs : UserDialogsImpl, IExtendedUserDialogs
    {
        public IDisposable ConfirmNeutral(ConfirmNeutralConfig config)
        {
            var dialog = OpenConfirmNeutral(config, null);
            _ = ReportAsync(dialog, config);
            return dialog;
        }

        public Task<ConfirmResult> ConfirmNeutralAsync(ConfirmNeutralConfig config, CancellationToken? cancelToken = null)
        {
            return ReportAsync(OpenConfirmNeutral(config, cancelToken), config);
        }

        public Task<ConfirmResult> ConfirmNeutralAsync(string message, string title = null, string okText = null, string cancelText = null, string neutralText = null, CancellationToken? cancelToken = null)
        {
            var config = new ConfirmNeutralConfig { Message = message, Title = title, OkText = okText, CancelText = cancelText };
            // A null neutral text keeps the config's default instead of overwriting it.
            config.NeutralText = neutralText ?? config.NeutralText;
            return ConfirmNeutralAsync(config, cancelToken);
        }

        // The buttons in ConfirmResult's order: ok, cancel, neutral.
        private OpenDialog OpenConfirmNeutral(ConfirmNeutralConfig config, CancellationToken? cancelToken)
        {
            // Null ok and cancel texts fall back to the defaults. The neutral text is passed as
            // given.
            return Open(DialogKind.Confirm, config.Title, config.Message, cancelToken, config.OkText ?? DefaultOkText, config.CancelText ?? DefaultCancelText, config.NeutralText);
        }

        private static async Task<ConfirmResult> ReportAsync(OpenDialog dialog, ConfirmNeutralConfig config)
        {
            var result = (ConfirmResult)await dialog.Result;
            config.OnAction?.Invoke(result);
            return result;
        }
    }
}
