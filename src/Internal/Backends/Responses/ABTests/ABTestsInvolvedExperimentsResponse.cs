/*
 * Response carrying the parsed involved-experiments JSON in Data, beside the base status fields.
 */
using Json = LansaVan.Core.Internal.Backends.Json;

namespace LansaVan.Core.Internal.Backends.Responses.ABTests
{
    internal class ABTestsInvolvedExperimentsResponse : BaseResponse
    {
        public Json::ABTestsInvolvedExperimentsJson Data { get; set; }
    }
}
