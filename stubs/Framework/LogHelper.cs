// Stand-in for the agent framework's logging: the agent host can't be had here.
using System;

namespace Torritix.Client.Framework.Common
{
    /// <summary>
    ///     A plug-in's log.
    /// </summary>
    public interface ILogHelper
    {
        void LogDebug(string message);

        void LogInfo(string message);

        void LogError(string message, Exception exception);
    }

    /// <summary>
    ///     Writes each line to standard error with the log id and level.
    /// </summary>
    public class LogHelper : ILogHelper
    {
        private readonly string _logId;

        public LogHelper(string logId)
        {
            _logId = logId;
        }

        public void LogDebug(string message)
        {
            Write("DEBUG", message);
        }

        public void LogInfo(string message)
        {
            Write("INFO", message);
        }

        public void LogError(string message, Exception exception)
        {
            Write("ERROR", message + ": " + exception);
        }

        private void Write(string level, string message)
        {
            Console.Error.WriteLine($"[{_logId}] {level} {message}");
        }
    }
}
