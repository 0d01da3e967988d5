/*
 * Records whether push notifications are allowed, together with a token, stamped with the creation
 * time in milliseconds. GetJson exposes the event as a JObject, and ToString exposes it as
 * tab-indented text.
 */
using System.Text;
using LansaVan.Core.External.Tools;
using LansaVan.Core.External.Tools.Extensions;
using Newtonsoft.Json.Linq;

namespace LansaVan.Core.Internal.Domain.Entities.Events
{
    internal sealed class PushTokenEventEntity : IEventEntity
    {
		private readonly long timestamp;
		private readonly long sessionId;
		private readonly bool isAllowed;
		private readonly string token;
		private readonly string inProgress;
		private readonly string code = EventsConstants.PUSH_TOKEN;

        public PushTokenEventEntity(long sessionId, bool isAllowed, string token, string inProgress)
		{
			timestamp = Time.GetTimestampInMilliseconds();
			this.sessionId = sessionId;
			this.isAllowed = isAllowed;
			this.token = token;
			this.inProgress = inProgress;
		}

		public string GetCode()
		{
			return code;
		}

		public JObject GetJson()
		{
			// token is added unconditionally, so a null token still produces a "token" key, which
			// serializes as null.
			var e = new JObject
			{
				{ "code", code },
				{ "timestamp", timestamp },
				{ "sessionId", sessionId },
				{ "isAllowed", isAllowed },
				{ "token", token}
			};

			e.AddAsElementOfArrayIfNotNullOrEmpty("inProgress", inProgress);

			return e;
		}

		public override string ToString()
		{
			var sb = new StringBuilder();

			sb.Append("\t code: " + code + "\n");
			sb.Append($"\t timestamp: {timestamp}\n");
			sb.Append($"\t sessionId: {sessionId}\n");
			sb.Append($"\t isAllowed: {isAllowed}\n");
			// The text line is always written, and concatenating a null token leaves nothing after
			// "token: ".
			sb.Append("\t token: " + token + "\n");
			sb.AppendIfNotNullOrEmpty(inProgress, "\t inProgress: " + inProgress + "\n");

			return sb.ToString().RemoveNewLineSymbolFromEnd();
		}
	}
}
