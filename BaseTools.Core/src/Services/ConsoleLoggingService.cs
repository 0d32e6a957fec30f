/*
 * Every logging call here, including SendLogs, returns at once without writing anything; the three
 * LogError overloads accept a message, an exception or both.
 */
using System;
using BaseTools.Core.DI;

namespace BaseTools.Core.Services
{
	public class ConsoleLoggingService : ILoggingService
	{
		public void LogInfo(string message)
		{
        }

		public void LogWarning(string warning)
		{
        }

		public void LogDebug(string message)
		{
        }

		public void LogError(string message)
		{
        }

		public void LogError(Exception exception)
		{
        }

		public void LogError(string message, Exception exception)
		{
        }

        public void SendLogs()
        {
        }
    }
}
