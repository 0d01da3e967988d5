/*
 * Binds IBackend to one shared Backend built from the kernel's network, JSON parser and content
 * builder; ContentInjectModule registers the latter two.
 */
using LansaVan.Core.External.Tools.Inject;
using LansaVan.Core.External.Tools.Inject.Syntax;

namespace LansaVan.Core.Internal.Backends
{
    internal sealed class BackendsInjectModule : InjectModule
    {
        public override void Load()
        {
            Bind<IBackend>().To(kernel => new Backend(kernel.Get<Networks.INetwork>(), kernel.Get<Json.IJsonParser>(), kernel.Get<Json.IContentBuilder>()))
                .InSingletonScope();
        }
    }
}
