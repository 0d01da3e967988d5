/*
 * Stores the referral attribution fields of a session (source, campaign, content, medium and term)
 * plus an in-progress string, stamped with the creation time in milliseconds. GetJson writes code,
 * timestamp and sessionId unconditionally and passes each attribution field through the same
 * helper. ToString prints a line for each field only when it is non-null and non-empty.
 */
using System.Text;
using LansaVan.Core.External.Tools;
using LansaVan.Core.External.Tools.Extensions;
using Newtonsoft.Json.Linq;

namespace LansaVan.Core.Internal.Domain.Entities.Events
{
    internal class ReferralEventEntity : IEventEntity
    {
		private readonly long timestamp;
		private readonly long sessionId;
		private readonly string source;
		private readonly string campaign;
		private readonly string content;
		private readonly string medium;
		private readonly string term;
		private readonly string inProgress;
		private readonly string code = EventsConstants.REFERRAL;

		public ReferralEventEntity(long sessionId, string source, string campaign, string content, string medium, string term, string inProgress)
		{
			timestamp = Time.GetTimestampInMilliseconds();
			this.sessionId = sessionId;
			this.source = source;
			this.campaign = campaign;
			this.content = content;
			this.medium = medium;
			this.term = term;
			this.inProgress = inProgress;
		}

		public string GetCode()
		{
			return code;
		}

		public JObject GetJson()
		{
			// Only these three keys are added directly; whether the rest appear depends on
			// AddIfValueNotNullOrEmpty, so a referral with all fields empty may reduce to just
			// these.
			var result = new JObject
			{
				{ "code", code },
				{ "timestamp", timestamp },
				{ "sessionId", sessionId }
			};

			result.AddIfValueNotNullOrEmpty("source", source);
			result.AddIfValueNotNullOrEmpty("campaign", campaign);
			result.AddIfValueNotNullOrEmpty("content", content);
			result.AddIfValueNotNullOrEmpty("medium", medium);
			result.AddIfValueNotNullOrEmpty("term", term);
			result.AddAsElementOfArrayIfNotNullOrEmpty("inProgress", inProgress);

			return result;
		}

		public override string ToString()
		{
			var sb = new StringBuilder();

			sb.Append("\t code: " + code + "\n");
			sb.Append($"\t timestamp: {timestamp}\n");
			sb.Append($"\t sessionId: {sessionId}\n");
			// Each label string is built by concatenation before AppendIfNotNullOrEmpty checks the
			// field, so it is created even when the line is then skipped.
			sb.AppendIfNotNullOrEmpty(source, "\t source: " + source + "\n");
			sb.AppendIfNotNullOrEmpty(campaign, "\t campaign: " + campaign + "\n");
			sb.AppendIfNotNullOrEmpty(content, "\t content: " + content + "\n");
			sb.AppendIfNotNullOrEmpty(medium, "\t medium: " + medium + "\n");
			sb.AppendIfNotNullOrEmpty(term, "\t term: " + term + "\n");
			sb.AppendIfNotNullOrEmpty(inProgress, "\t inProgress: " + inProgress + "\n");

			return sb.ToString().RemoveNewLineSymbolFromEnd();
		}
    }
}
