/*
 * Holds the user data the backend returns on identification, deserialized through the JsonProperty
 * names. The two ids and the timestamp are non-nullable longs, so a missing key leaves them at 0.
 * The other fields are nullable, so a missing key stays null and can be told apart from a real
 * zero or false.
 */
using Newtonsoft.Json;

namespace LansaVan.Core.Internal.Backends.Json.Identification
{
   internal class UserDataJson
    {
        [JsonProperty("lansavanId")]
        public long LansavanId { get; set; }

        [JsonProperty("crossPlatformLansavanId")]
        public long CrossPlatformLansavanId { get; set; }

        [JsonProperty("lansavanIdTimestamp")]
        public long LansavanIdTimestamp { get; set; }

        [JsonProperty("pCount")]
        public long? PCount { get; set; }

        [JsonProperty("pSum")]
        public double? PSum { get; set; }

        [JsonProperty("created")]
        public long? Created { get; set; }

        [JsonProperty("newUser")]
        public bool? NewUser { get; set; }

        [JsonProperty("firstVersion")]
        public string FirstVersion { get; set; }

        [JsonProperty("pCapacity")]
        public long? PCapacity { get; set; }

        [JsonProperty("sbsCount")]
        public long? SBSCount { get; set; }

        [JsonProperty("sbsSum")]
        public double? SBSSum { get; set; }

        [JsonProperty("sbsStatus")]
        public SBSStatus? SBSStatus { get; set; }

        [JsonProperty("channel")]
        public long? Channel { get; set; }

        [JsonProperty("campaign")]
        public long? Campaign { get; set; }
    }
}
