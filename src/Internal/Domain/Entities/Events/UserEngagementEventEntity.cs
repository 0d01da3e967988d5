/*
 * Captures a user engagement event as a fixed snapshot. The timestamp comes from the millisecond
 * clock at construction, and the fields are readonly. GetJson always writes code, timestamp,
 * level, length and sessionId, and adds inProgress only when it is non-null and non-empty.
 * ToString prints the fields as tab-indented lines, but places sessionId before level and length,
 * unlike the JSON order. The trailing newline is trimmed from the result.
 */
using System.Text;
using LansaVan.Core.External.Tools;
using LansaVan.Core.External.Tools.Extensions;
using Newtonsoft.Json.Linq;

namespace LansaVan.Core.Internal.Domain.Entities.Events
{
    internal class UserEngagementEventEntity : IEventEntity
    {
        private readonly long timestamp;
        private readonly long level;
        /// <summary>
        /// The length is stored as given, with no unit or range check here.
        /// </summary>
        private readonly long length;
        private readonly long sessionId;
        private readonly string inProgress;

        private readonly string code = EventsConstants.USER_ENGAGEMENT;

        public UserEngagementEventEntity(long level, long length, long sessionId, string inProgress)
        {
            timestamp = Time.GetTimestampInMilliseconds();
            this.level = level;
            this.length = length;
            this.sessionId = sessionId;
            this.inProgress = inProgress;
        }

        public string GetCode()
        {
            return code;
        }

        public JObject GetJson()
        {
            var localJson = new JObject
            {
                { "code", code },
                { "timestamp", timestamp },
                { "level", level },
                { "length", length },
                { "sessionId", sessionId }
            };

            // Empty or null progress text leaves the "inProgress" key out of the JSON.
            localJson.AddAsElementOfArrayIfNotNullOrEmpty("inProgress", inProgress);

            return localJson;
        }

        public override string ToString()
        {
            var result = new StringBuilder();

            result.Append("\t code: " + code + "\n");
            result.Append($"\t timestamp: {timestamp}\n");
            result.Append($"\t sessionId: {sessionId}\n");
            result.Append($"\t level: {level}\n");
            result.Append($"\t length: {length}\n");
            // The label string is concatenated even when inProgress is empty, but it is appended
            // only when inProgress has text.
            result.AppendIfNotNullOrEmpty(inProgress, "\t inProgress: " + inProgress + "\n");

            // Trims the newline left by the last appended line, so the text ends with either the
            // length line or the inProgress line.
            return result.ToString().RemoveNewLineSymbolFromEnd();
        }
    }
}
