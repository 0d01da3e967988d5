/*
 * Identifies an experiment and a group. ToJson serializes the object under its JsonProperty names,
 * giving an object with "id" and "group" keys, which EventsController places on event entries.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LansaVan.Core.Internal.Domain.Entities.ABTests
{
    internal class ABTestsExperimentMarkerEntity
    {
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("group")]
        public string Group { get; set; }

        public JObject ToJson()
        {
            return JObject.FromObject(this);
        }
    }
}
