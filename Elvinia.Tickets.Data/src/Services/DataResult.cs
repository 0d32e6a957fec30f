/*
 * Outcome of one fetching step: success flag, data and captured error.
 */
using System;

namespace Elvinia.Tickets.Data.Services
{
	public class DataResult<T>
	{
		public bool IsSuccess { get; set; }
		public T Data { get; set; }
		public Exception Exception { get; set; }
	}
}
