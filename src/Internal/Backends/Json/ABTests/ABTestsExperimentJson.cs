/*
 * Describes one experiment as read from the remote config JSON, maps it to a domain entity for a
 * given project, and formats it for logging. Its conditions pass through ExpirationDateConverter,
 * which turns nested condition objects into flat conditions with search paths, before ToEntity
 * maps each one to an entity.
 */
using System.Linq;
using System.Text;
using LansaVan.Core.Internal.Domain.Entities.ABTests;
using Newtonsoft.Json;

namespace LansaVan.Core.Internal.Backends.Json.ABTests
{
    class ABTestsExperimentJson
    {
        [JsonProperty("conditions")]
        [JsonConverter(typeof(ExpirationDateConverter))]
        public ABTestsExperimentConditionJson[] Conditions { get; set; }
                           
        [JsonProperty("parameters")]
        public ABTestsExperimentParameterJson[] Parameters { get; set;}
        
        [JsonProperty("id")]
        public long Id { get; set;}
        
        [JsonProperty("creationDate")]
        public long CreationDate { get; set; }
        
        [JsonProperty("updateDate")]
        public long UpdateDate { get; set; }
        
        [JsonProperty("completionDate")]
        public long CompletionDate { get; set; }
        
        [JsonProperty("isTesting")]
        public bool IsTesting { get; set; }
        
        public ABTestsExperimentEntity ToEntity(long projectId)
        {
            // A missing conditions or parameters array stays null in the entity rather than
            // becoming empty.
            var experimentEntity = new ABTestsExperimentEntity
            {
                ProjectId = projectId,
                ExperimentId = Id,
                CreationDate = CreationDate,
                UpdateDate = UpdateDate,
                CompletionDate = CompletionDate,
                IsTesting = IsTesting,
                Conditions = Conditions?.Select(x => x.ToEntity()).ToArray(),
                Parameters = Parameters?.Select(x => x.ToEntity()).ToArray()
            };

            return experimentEntity;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append($"\n\t\t[experiment: {Id}");
            sb.Append($"\n\t\tupdateDate: {UpdateDate}");
            sb.Append($"\n\t\tcreationDate: {CreationDate}");
            sb.Append($"\n\t\tcompletionDate: {CompletionDate}");
            sb.Append($"\n\t\tconditions:");
            // Each condition prints its event code, the last step of its search path and its
            // comparison. For example, event code buy with path [item, price], key K and value 10
            // prints eventCode: buy and condition: price K 10. An experiment without conditions
            // prints an empty list.
            var conditions = Conditions?.Select(x =>
                $"\n\t\t\t[eventCode: {x.EventCode} \n\t\t\tcondition: {x.SearchPath?.LastOrDefault() ?? string.Empty} {$"{x.Comparison?.Key} {x.Comparison?.Value}]"}")
                .ToArray() ?? new string[0];
            sb.Append(string.Join(", ", conditions));
            sb.Append("]");
            return sb.ToString();
        }
    }
}
