/*
 * Reads the retryAfter value from an identification response with status 202.
 */
using Newtonsoft.Json;

namespace LansaVan.Core.Internal.Backends.Json.Identification
{
   internal class RetryAfterJson
    {
        [JsonProperty("retryAfter")]
        public long RetryAfter { get; set; }
    }
}
