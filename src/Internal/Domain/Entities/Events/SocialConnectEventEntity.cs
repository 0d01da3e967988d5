/*
 * Records that a social network was connected at a given level in a session, with the creation
 * time stamped in milliseconds. The event is rendered as a JObject and as tab-indented text.
 */
using System.Text;
using LansaVan.Core.External.Tools;
using LansaVan.Core.External.Tools.Extensions;
using Newtonsoft.Json.Linq;

namespace LansaVan.Core.Internal.Domain.Entities.Events
{
    internal class SocialConnectEventEntity : IEventEntity
    {
		private readonly long timestamp;
		private readonly long sessionId;
		private readonly long level;
		private readonly string socialNetwork;
		private readonly string inProgress;
		private readonly string code = EventsConstants.SOCIAL_NETWORK_CONNECT;

		public SocialConnectEventEntity(long sessionId, long level, string socialNetwork, string inProgress)
		{
			timestamp = Time.GetTimestampInMilliseconds();
			this.sessionId = sessionId;
			this.level = level;
			this.socialNetwork = socialNetwork;
			this.inProgress = inProgress;
		}

		public string GetCode()
		{
			return code;
		}

		public JObject GetJson()
		{
			// socialNetwork is written unconditionally, so a null name appears as JSON null
			// instead of being left out; only inProgress goes through a conditional helper.
			var result = new JObject
			{
				{ "code", code},
				{ "timestamp", timestamp },
				{ "sessionId", sessionId },
				{ "level", level },
				{ "socialNetwork", socialNetwork }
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
			sb.Append($"\t level: {level}\n");
			// Concatenating a null socialNetwork yields the label with nothing after it.
			sb.Append("\t socialNetwork: " + socialNetwork + "\n");
			sb.AppendIfNotNullOrEmpty(inProgress, "\t inProgress: " + inProgress + "\n");

			return sb.ToString().RemoveNewLineSymbolFromEnd();
		}
	}
}
