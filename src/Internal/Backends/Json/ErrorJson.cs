/*
 * Deserialization target for an error body's "title" and "detail" fields; "detail" maps to
 * Details.
 */
using Newtonsoft.Json;

namespace LansaVan.Core.Internal.Backends.Json
{
    internal class ErrorJson
    {
        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("detail")]
        public string Details { get; set; }
    }
}
