/*
 * Exposes the static Log level as an instance property, so every instance reads and changes one
 * shared setting.
 */
using LansaVan.Core.External.Modules.Logging;
using LansaVan.Core.Internal.Logs;

namespace LansaVan.Core.Internal.Modules.Logging
{
    internal class LoggingModule : ILoggingModule
    {
        public ELogLevel LogLevel
        {
            get { return Log.LogLevel; }
            set { Log.LogLevel = value; }
        }
    }
}
