using Maps.Common.Services;
using Maps.Common.Services.Logging;
using System;

namespace Maps.AvizoBridge.Plugin.Properties
{
    public static class Log
    {

        /// <summary>
        /// The logging service is looked up on every call and is not cached.
        /// </summary>
        private static ILoggingService LoggingService
        {
            get { return MapsServices.GetService<ILoggingService>(); }
        }

        /// <summary>
        /// Send an info message to Maps LoggingService
        /// </summary>
        /// <param name="logMessage"> The message to send. </param>
        public static void Info(string logMessage)
        {
            // Every entry is tagged with the plug-in process as its originator.
            LoggingService.LogInfo(logMessage, Originator.PlugInProcess);
        }
        /// <summary>
        /// Send an warning message to Maps LoggingService
        /// </summary>
        /// <param name="logMessage"> The message to send. </param>
        public static void Warning(string logMessage)
        {
            // A warning is logged without an exception.
            LoggingService.LogWarning(logMessage, Originator.PlugInProcess, null);
        }
        /// <summary>
        /// Send an error message to Maps LoggingService
        /// </summary>
        /// <param name="logMessage"> The message to send. </param>
        /// <param name="exception"> The exception to log along with the message. </param>
        public static void Error(string logMessage, Exception exception = null)
        {
            LoggingService.LogError(logMessage, Originator.PlugInProcess, exception);
        }
    }
}
