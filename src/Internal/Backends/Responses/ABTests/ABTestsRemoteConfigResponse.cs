/*
 * Response carrying the parsed A/B remote config JSON in Data, beside the base status fields.
 */
using Json = LansaVan.Core.Internal.Backends.Json;

namespace LansaVan.Core.Internal.Backends.Responses.ABTests
{
    internal class ABTestsRemoteConfigResponse : BaseResponse
    {
        public Json::ABTests.ABTestsRemoteConfigJson Data { get; set; }
    }
}
