using System;

namespace BaseTools.Core.Common
{
    /// <summary>
    /// Runs OnDisposeAction once, when the using block that holds it ends.
    /// </summary>
    public class Releaser : IDisposable
    {
        private bool _isDisposed;

        public Action<Releaser> OnDisposeAction { get; set; }

        public void Dispose()
        {
            if (_isDisposed)
                return;

            _isDisposed = true;
            OnDisposeAction?.Invoke(this);
        }
    }
}
