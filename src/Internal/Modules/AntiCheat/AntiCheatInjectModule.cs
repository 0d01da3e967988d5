/*
 * Binds IAntiCheatModule to one shared AntiCheatModule built from the state manager, the main task
 * queue chosen by its inject key, and the backend, so receipt checks read SDK state through that
 * queue.
 */
using LansaVan.Core.External;
using LansaVan.Core.External.Modules.AntiCheat;
using LansaVan.Core.External.Tools.Inject;
using LansaVan.Core.External.Tools.Inject.Syntax;
using LansaVan.Core.External.Tools.Queue;

namespace LansaVan.Core.Internal.Modules.AntiCheat
{
    internal class AntiCheatInjectModule : InjectModule
    {
        #region InjectModule

        public override void Load() =>
            Bind<IAntiCheatModule>()
                .To<AntiCheatModule>(kernel => new AntiCheatModule(
                    kernel.Get<Managers.IStateManager>(),
                    kernel.Get<ITaskQueue>(CoreInjectIdentifiers.MAIN_QUEUE_INJECT_KEY),
                    kernel.Get<Backends.IBackend>()))
                .InSingletonScope();
        #endregion
    }
}
