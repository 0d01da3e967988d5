/*
 * Holds a push-opened event. The constructor stamps the creation time in milliseconds and keeps
 * the session id, push id, button id and in-progress string. GetJson emits these as a JObject, and
 * ToString emits them as tab-indented lines.
 */
using System.Text;
using LansaVan.Core.External.Tools;
using LansaVan.Core.External.Tools.Extensions;
using Newtonsoft.Json.Linq;

namespace LansaVan.Core.Internal.Domain.Entities.Events
{
    internal sealed class PushOpenedEventEntity : IEventEntity
    {
        private readonly long timestamp;
		private readonly long sessionId;
		private readonly long pushId;
		private readonly string buttonId;
		private readonly string inProgress;
		private readonly string code = EventsConstants.PUSH_OPENED;

        public PushOpenedEventEntity(long sessionId, long pushId, string buttonId, string inProgress)
        {
			timestamp = Time.GetTimestampInMilliseconds();
            this.sessionId = sessionId;
            this.pushId = pushId;
            this.buttonId = buttonId;
			this.inProgress = inProgress;
        }

        public string GetCode()
        {
            return code;
        }

        public JObject GetJson()
        {
			var result = new JObject
			{
				{ "code", code },
				{ "timestamp", timestamp },
				{ "sessionId", sessionId },
				{ "pushId", pushId }
			};

			// The JSON key is "button", while the field and the text label use buttonId, so the
			// two outputs name the same value differently.
			result.AddIfValueNotNullOrEmpty("button", buttonId);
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
			sb.AppendIfNotNullOrEmpty(buttonId, "\t buttonId: " + buttonId + "\n");
			sb.AppendIfNotNullOrEmpty(inProgress, "\t inProgress: " + inProgress + "\n");

			// Each line is appended with a trailing "\n", so the last one is passed to
			// RemoveNewLineSymbolFromEnd before returning.
			return sb.ToString().RemoveNewLineSymbolFromEnd();
        }
    }
}
