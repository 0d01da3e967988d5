/*
 * Registers IPlatform as one shared Platform built from the container's application, device,
 * display and lifecycle providers.
 */
using LansaVan.Core.External.Dependencies.Providers;
using LansaVan.Core.External.Tools.Inject;
using LansaVan.Core.External.Tools.Inject.Syntax;

namespace LansaVan.Core.Internal.Platforms
{
    internal sealed class PlatformInjectModule : InjectModule
    {
        public override void Load()
        {
            // Because of singleton scope, the Initialize and Release state and the event
            // subscribers are shared by every consumer of IPlatform.
            Bind<IPlatform>().To<Platform>(
                kernel =>
                {
                    var applicationProvider = kernel.Get<IApplicationProvider>();
                    var deviceProvider = kernel.Get<IDeviceProvider>();
                    var displayProvider = kernel.Get<IDisplayProvider>();
                    var lifecycleProvider = kernel.Get<ILifecycleProvider>();

                    return new Platform(applicationProvider, deviceProvider, displayProvider, lifecycleProvider);
                }
            ).InSingletonScope();
        }
    }
}
