/*
 * Deserializes one involved experiment from backend JSON: its numeric id and group string.
 */
using Newtonsoft.Json;

namespace LansaVan.Core.Internal.Backends.Json
{
    internal class ABTestsInvolvedExperimentJson
    {
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("group")]
        public string Group { get; set; }
    }
}
