using System;

namespace Elvinia.Tickets.Data.Services
{
    /// <summary>
    /// What every API call of one service shares.
    /// </summary>
    public class RestServiceConfig
    {
        public Uri BaseAddress { get; set; }
    }
}
