/*
 * Formats and writes log lines by level. The delegate type describes a handler that receives a
 * level, a sender and a message.
 */
using LansaVan.Core.External.Modules.Logging;

namespace LansaVan.Core.Internal.Logs
{
    internal delegate void LogMessageHandler(ELogLevel logLevel, object sender, string message);

    internal interface ILogStreamer
    {
        string Formatting(ELogLevel logLevel, string message);

        void WriteLine(ELogLevel logLevel, string message);
    }
}
