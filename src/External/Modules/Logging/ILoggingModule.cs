/*
 * Log levels are numbered from No (1) up to Debug (5), with Unknown as the zero default. The
 * module exposes the level as a read-write property.
 */
namespace LansaVan.Core.External.Modules.Logging
{
    internal enum ELogLevel
    {
        Unknown = 0,
        No = 1,
        Error = 2,
        Warning = 3,
        Info = 4,
        Debug = 5
    }

    internal interface ILoggingModule
    {
        ELogLevel LogLevel { get; set; }
    }
}
