/*
 * Ticket for one request issued by ParallelRequestManager. It stays actual until it is invalidated
 * or its owner starts another request, and it records its UTC creation time.
 */
using System;
using System.Threading;

namespace Elvinia.Tickets.ViewModels.Common
{
    public class RequestToken 
    {
        #region Fields

        private readonly ParallelRequestManager _owner;
        private bool _isValid = true;

        #endregion

        #region Properties

        public bool IsRequestActual => _isValid && _owner.Current == this;

        /// <summary>
        /// Comes from its own private manager, so it stays actual unless Invalidate is called on
        /// it.
        /// </summary>
        public static RequestToken ValidRequest { get; } = new ParallelRequestManager().StartRequest();

        public CancellationToken? CancellationToken { get; set; }
        #endregion

        #region Properties

        public DateTime TimeStamp { get; private set; }

		#endregion

		#region Constructor

		internal RequestToken(ParallelRequestManager owner)
		{
			_owner = owner;
			TimeStamp = DateTime.UtcNow;
		}

		#endregion



		#region Methods

		public void Invalidate()
        {
            _isValid = false;
        }

		#endregion
	}
}
