/*
 * Binds ILoggingModule to one shared LoggingModule, created with no dependencies because it only
 * forwards to the static log settings.
 */
using LansaVan.Core.External.Modules.Logging;
using LansaVan.Core.External.Tools.Inject;

namespace LansaVan.Core.Internal.Modules.Logging
{
    internal class LoggingInjectModule : InjectModule
    {
        #region InjectModule

        public override void Load() =>
            Bind<ILoggingModule>()
                .To<LoggingModule>(kernel => new LoggingModule())
                .InSingletonScope();
        #endregion
    }
}
