/*
 * Represents a push-received event. The constructor records the current time in milliseconds
 * together with the session id, push id and an in-progress string. GetJson and ToString expose the
 * same values, along with code, as a JObject and as tab-indented text.
 */
using System.Text;
using LansaVan.Core.External.Tools;
using LansaVan.Core.External.Tools.Extensions;
using Newtonsoft.Json.Linq;

namespace LansaVan.Core.Internal.Domain.Entities.Events
{
    internal class PushReceivedEventEntity : IEventEntity
    {
		private readonly long timestamp;
        private readonly long sessionId;
        private readonly long pushId;
        private readonly string inProgress;
		private readonly string code = EventsConstants.PUSH_RECEIVED;

        public PushReceivedEventEntity(long sessionId, long pushId, string inProgress)
        {
			// Stamping here means the timestamp reflects when the entity was built, not when it is
			// serialized or sent.
			timestamp = Time.GetTimestampInMilliseconds();
            this.sessionId = sessionId;
            this.pushId = pushId;
            this.inProgress = inProgress;
        }
        
        public string GetCode()
        {
            return code;
        }

        public JObject GetJson()
        {
            // code, timestamp, sessionId and pushId are added unconditionally; pushId is a long,
            // so 0 is written rather than omitted.
            var result = new JObject
            {
                { "code", code},
                { "timestamp", timestamp },
                { "sessionId", sessionId },
                { "pushId", pushId }
            };
            
            result.AddAsElementOfArrayIfNotNullOrEmpty("inProgress", inProgress);
                        
            return result;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();

            sb.Append("\t code: " + code + "\n");
            sb.Append($"\t timestamp: {timestamp}\n");
            sb.Append($"\t sessionId: {sessionId}\n");
            sb.Append($"\t pushId: {pushId}\n");
            sb.AppendIfNotNullOrEmpty(inProgress, "\t inProgress: " + inProgress + "\n");

            return sb.ToString().RemoveNewLineSymbolFromEnd();
        }
    }
}
