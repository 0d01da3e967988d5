/*
 * Finished request produced by RequestBuilder.Build. Send forwards to the wrapped platform
 * request, which already holds the URI and any content, so each call sends again with that same
 * state.
 */
using System.Threading.Tasks;
using LansaVan.Core.External.Tools;
using LansaVan.Core.Internal.Networks.Platform;

namespace LansaVan.Core.Internal.Networks.Internal
{
    internal sealed class Request : IRequest
    {
        private readonly IPlatformHttpRequest platformHttpRequest;

        public Request(IPlatformHttpRequest platformHttpRequest)
        {
            Ensure.ArgumentNotNull(platformHttpRequest, nameof(platformHttpRequest));
            this.platformHttpRequest = platformHttpRequest;
        }

        public async Task<Networks.Response> Send()
        {
            return await platformHttpRequest.Send().ConfigureAwait(false);
        }
    }
}
