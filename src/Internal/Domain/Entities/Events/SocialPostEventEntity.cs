/*
 * Records a post to a social network at a given level in a session, with a reason for the post and
 * an in-progress string, stamping the creation time in milliseconds. GetJson and ToString expose
 * these values as a JObject and as tab-indented text.
 */
using System.Text;
using LansaVan.Core.External.Tools;
using LansaVan.Core.External.Tools.Extensions;
using Newtonsoft.Json.Linq;

namespace LansaVan.Core.Internal.Domain.Entities.Events
{
    internal class SocialPostEventEntity : IEventEntity
    {
		private readonly long timestamp;
		private readonly long sessionId;
		private readonly long level;
		private readonly string socialNetwork;
		private readonly string postReason;
		private readonly string inProgress;
		private readonly string code = EventsConstants.SOCIAL_NETWORK_POST;

		public SocialPostEventEntity(long sessionId, long level, string socialNetwork, string postReason, string inProgress)
		{
			timestamp = Time.GetTimestampInMilliseconds();
			this.sessionId = sessionId;
			this.level = level;
			this.socialNetwork = socialNetwork;
			this.postReason = postReason;
			this.inProgress = inProgress;
		}

		public string GetCode()
		{
			return code;
		}

		public JObject GetJson()
		{
			// socialNetwork and postReason are added unconditionally, so either can appear as JSON
			// null, unlike the referral fields, which go through AddIfValueNotNullOrEmpty.
			var result = new JObject
			{
				{ "code", code },
				{ "timestamp", timestamp },
				{ "sessionId", sessionId },
				{ "level", level },
				{ "socialNetwork", socialNetwork },
				{ "postReason", postReason }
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
			sb.Append("\t socialNetwork: " + socialNetwork + "\n");
			// A null postReason leaves the label with an empty value rather than dropping the
			// line.
			sb.Append("\t postReason: " + postReason + "\n");
			sb.AppendIfNotNullOrEmpty(inProgress, "\t inProgress: " + inProgress + "\n");

			return sb.ToString().RemoveNewLineSymbolFromEnd();
		}
	}
}
