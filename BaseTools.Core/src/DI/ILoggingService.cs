/*
 * Logging contract with info, warning, debug and error levels; errors take a message, an
 * exception, or both.
 */
using System;

namespace BaseTools.Core.DI
{
    public interface ILoggingService
    {
        void LogInfo(string message);
        void LogWarning(string warning);
        void LogDebug(string message);
        void LogError(string message);
        void LogError(Exception exception);
        void LogError(string message, Exception exception);
        void SendLogs();
    }
}
