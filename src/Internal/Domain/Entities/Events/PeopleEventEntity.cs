/*
 * Records a single people event as an immutable snapshot. The constructor stamps the creation time
 * in milliseconds and keeps the level, session id, parameter map and in-progress string. GetJson
 * turns these into a Newtonsoft JObject under fixed property names, and ToString renders the same
 * data as tab-indented lines. The parameter dictionary is kept by reference, so entries the caller
 * changes after construction show up in later GetJson and ToString calls.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LansaVan.Core.External.Tools;
using LansaVan.Core.External.Tools.Extensions;
using Newtonsoft.Json.Linq;

namespace LansaVan.Core.Internal.Domain.Entities.Events
{
    internal sealed class PeopleEventEntity : IEventEntity
    {
        private readonly long timestamp;
        private readonly long level;
        private readonly long sessionId;
        private readonly IReadOnlyDictionary<string, object> parameters;
        private readonly string inProgress;
		private readonly string code = EventsConstants.PEOPLE_EVENT;

        public PeopleEventEntity(long level, long sessionId, IReadOnlyDictionary<string, object> parameters, string inProgress)
        {
            // The time is taken here rather than in GetJson, so serializing one instance
            // repeatedly reports the same timestamp each time.
            timestamp = Time.GetTimestampInMilliseconds();
            this.level = level;
            this.sessionId = sessionId;
            this.parameters = parameters;
            this.inProgress = inProgress;
        }

        public string GetCode()
        {
            return code;
        }

        public JObject GetJson()
        {
            var result = new JObject();

            result.Add("code", code);
            result.Add("timestamp", timestamp);
            result.Add("level", level);
            result.Add("sessionId", sessionId);
            
            // A null map still produces a "parameters" key holding JSON null, while an empty map
            // produces an empty object {}.
            if (parameters != null)
            {
                var jParameters = new JObject();
                // Values arrive boxed as object, so each pair goes through AddBoxedPrimitive
                // rather than JObject.Add.
                foreach(var parameter in parameters)
                    jParameters.AddBoxedPrimitive(parameter.Key, parameter.Value);

                result.Add("parameters", jParameters);
            }
            else
            {
                result.Add("parameters", null);
            }
            
            result.AddAsElementOfArrayIfNotNullOrEmpty("inProgress", inProgress);

            return result;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("\t code: " + code + "\n");
            sb.Append($"\t timestamp: {timestamp}\n");
            sb.Append($"\t sessionId: {sessionId}\n");
            sb.Append($"\t level: {level}\n");
            // Unlike GetJson, an empty or null map prints nothing here, and a null value prints
            // the text null, e.g. key age with a null value gives "parameter key: age value:
            // null".
            if (parameters != null && parameters.Count > 0)
            {
                sb.Append("\t parameters: \n");
                var p = parameters.Select(x => $"\t\t parameter key: {x.Key} value: {x.Value ?? "null"}").ToArray();
                // AppendLine ends the block with Environment.NewLine rather than "\n", so line
                // endings in this text can be mixed where the two differ.
                sb.AppendLine(string.Join("\n", p));
            }

            sb.AppendIfNotNullOrEmpty(inProgress, "\t inProgress: " + inProgress + "\n");

            return sb.ToString().RemoveNewLineSymbolFromEnd();
        }
    }
}
