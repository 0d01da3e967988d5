/*
 * Captures a tutorial event as a fixed snapshot. The timestamp comes from the millisecond clock
 * when the event is constructed, and every field is readonly. GetJson always writes code,
 * timestamp, sessionId, level and step, and adds inProgress through a helper only when that string
 * is non-null and non-empty. ToString lists the same fields in the same order as tab-indented
 * lines.
 */
using System.Text;
using LansaVan.Core.External.Tools;
using LansaVan.Core.External.Tools.Extensions;
using Newtonsoft.Json.Linq;

namespace LansaVan.Core.Internal.Domain.Entities.Events
{
    internal class TutorialEventEntity : IEventEntity
    {
        private readonly long timestamp;
        private readonly long level;
        private readonly long sessionId;
        private readonly long step;
        private readonly string inProgress;

        /// <summary>
        /// The code comes from EventsConstants, so GetCode and both outputs report the same value
        /// for every instance.
        /// </summary>
        private readonly string code = EventsConstants.TUTORIAL;

        public TutorialEventEntity(long level, long sessionId, long step, string inProgress)
        {
            timestamp = Time.GetTimestampInMilliseconds();
            this.level = level;
            this.sessionId = sessionId;
            this.step = step;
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
                { "sessionId", sessionId },
                { "level", level },
                { "step", step }
            };

            // Going by the helper name, a non-empty value is written as an element of an array,
            // not as a plain string.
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
            result.Append($"\t step: {step}\n");
            // The label string is built before the check runs, but it is appended only when
            // inProgress has text.
            result.AppendIfNotNullOrEmpty(inProgress, "\t inProgress: " + inProgress + "\n");

            // Each line ends in "\n", and the last one is trimmed, so the output ends with the
            // final field's value, for example "\t step: 3".
            return result.ToString().RemoveNewLineSymbolFromEnd();
        }
    }
}
