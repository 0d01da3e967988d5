/*
 * Formats log lines as a local-time timestamp, an SDK version tag, the upper-cased level name and
 * the message. It then writes the already formatted text to System.Diagnostics.Trace and drops any
 * exception the trace listeners throw.
 */
using System;
using System.Diagnostics;
using LansaVan.Core.External.Modules.Logging;
using LansaVan.Core.Internal.Parameters;

namespace LansaVan.Core.Internal.Logs
{
    internal sealed class DefaultLogStreamer : ILogStreamer
    {
        /// <summary>
        /// Example: "2024/01/02 03:04:05 [LansaVan 1.0] DEBUG text"; the time is local time.
        /// </summary>
        public string Formatting(ELogLevel logLevel, string message)
        {
            var logLevelStr = logLevel.ToString().ToUpper();
            var timestamp = $"{DateTime.Now:yyyy/MM/dd HH:mm:ss}";

            return $"{timestamp} [LansaVan {VersionParameters.SdkVersion}] {logLevelStr} {message}";
        }

        public void WriteLine(ELogLevel logLevel, string message)
        {
            try
            {
                Trace.WriteLine(message);
            }
            catch (Exception)
            {
                // A failing trace listener is swallowed here, so that line is lost without the
                // caller seeing an error.
                return;
            }
        }
    }
}
