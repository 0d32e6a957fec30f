/*
 * Confirm dialogs with Ok, Cancel and Neutral choices. The synchronous call returns an IDisposable
 * handle. The async calls return a ConfirmResult and take an optional cancellation token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Elvinia.Tickets.Services
{
	public enum ConfirmResult
	{
		Ok,
		Cancel,
		Neutral
	}

	public interface IExtendedUserDialogs
	{
		IDisposable ConfirmNeutral(ConfirmNeutralConfig config);

		Task<ConfirmResult> ConfirmNeutralAsync(ConfirmNeutralConfig config, CancellationToken? cancelToken = null);

		Task<ConfirmResult> ConfirmNeutralAsync(string message, string title = null, string okText = null, string cancelText = null, string neutralText = null, CancellationToken? cancelToken = null);


	}
}
