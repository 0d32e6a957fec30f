/*
 * Keeps only the latest request current. Each StartRequest cancels the previous cancellation
 * source, if any, and replaces Current, so earlier RequestTokens stop being actual.
 */
using System.Threading;

namespace Elvinia.Tickets.ViewModels.Common
{
    public class ParallelRequestManager
    {
		#region Fields

		private CancellationTokenSource _actualCancellationSource;

		#endregion

		#region Properties

		public RequestToken Current { get; private set; }

		public bool UseCancellationTokens { get; set; }

		#endregion



		#region Methods

		public RequestToken StartRequest()
        {
            _actualCancellationSource?.Cancel();

            var token = new RequestToken(this);

            // Tokens get a CancellationToken only in this mode; otherwise theirs stays null.
            if (UseCancellationTokens)
            {
                var actualCancellationSource = new CancellationTokenSource();
                _actualCancellationSource = actualCancellationSource;

                token.CancellationToken = actualCancellationSource.Token;
            }

            Current = token;

            return token;
        }

        /// <summary>
        /// Starting a request that nobody holds leaves no outstanding token actual.
        /// </summary>
        public void InvalidateCurrentRequest()
        {
            StartRequest();
        }

		#endregion
	}
}
