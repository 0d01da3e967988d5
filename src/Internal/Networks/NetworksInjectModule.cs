/*
 * Registers INetwork as one shared Network built from the container's IHttpTransportClient, so
 * every consumer uses the same transport, and one Dispose call shuts it down for all of them.
 */
using LansaVan.Core.External.Tools.Inject;
using LansaVan.Core.External.Tools.Inject.Syntax;
using LansaVan.Core.Internal.Networks.TransportClient;

namespace LansaVan.Core.Internal.Networks
{
    internal sealed class NetworksInjectModule : InjectModule
    {
        public override void Load()
        {
            Bind<INetwork>().To<Network>(kernel =>
            {
                var httpTransportClient = kernel.Get<IHttpTransportClient>();

                return new Network(httpTransportClient);
            }).InSingletonScope();
        }
    }
}
