/*
 * Checks the log level filter of the static Logging module, using Manage test helpers to produce
 * messages. The previous level and the handler are put back in finally, because both are static
 * and shared with every other test.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using LansaVan.Core.External;
using LansaVan.Core.External.Modules.Logging;
using LansaVan.Core.Internal.Logs;
using Xunit;

namespace LansaVan.Core.Tests
{
    public class LoggingTests
    {
        [Fact]
        public async Task MessagesBelowTheLevelAreNotWritten()
        {
            var written = new List<ELogLevel>();
            var previousLevel = CoreModulesMediator.Logging.LogLevel;
            Log.LogMessageEventHandler = (level, sender, message) => written.Add(level);
            try
            {
                CoreModulesMediator.Logging.LogLevel = ELogLevel.Warning;
                // Unknown is not accepted as a level, so the Warning set just before stays in
                // force.
                CoreModulesMediator.Logging.LogLevel = ELogLevel.Unknown;
                Assert.Equal(ELogLevel.Warning, CoreModulesMediator.Logging.LogLevel);

                CoreModulesMediator.Manage.TestLogs();
                await CoreModulesMediator.Manage.GetTestCustomUrl();

                // With the level at Warning, only an Error and a Warning message from these two
                // calls reach the handler, in that order.
                Assert.Equal(new[] { ELogLevel.Error, ELogLevel.Warning }, written);
            }
            finally
            {
                Log.LogMessageEventHandler = null;
                CoreModulesMediator.Logging.LogLevel = previousLevel;
            }
        }
    }
}
