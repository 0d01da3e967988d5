/*
 * Top-level shape of the A/B-test remote config: its experiments, a version number and user
 * properties. Of these, only the user properties, which carry a country, map to an entity here.
 */
using LansaVan.Core.Internal.Domain.Entities.ABTests;
using Newtonsoft.Json;

namespace LansaVan.Core.Internal.Backends.Json.ABTests
{
    class ABTestsRemoteConfigJson
    {
        [JsonProperty("experiments")]
        public ABTestsExperimentJson[] Experiments { get; set; }
        
        [JsonProperty("version")]
        public long Version {get; set; }
        
        [JsonProperty("userProperties")]
        public ABTestsUserProperties UserProperties { get; set; }
    }

    class ABTestsUserProperties
    {
        [JsonProperty("country")]
        public string Country { get; set; }
        
        public ABTestsUserPropertiesEntity ToEntity()
        {
            return new ABTestsUserPropertiesEntity() { Country = Country };
        }
    }
}
