/*
 * Records whether tracking is allowed, without a session id or level, stamping the creation time
 * in milliseconds. GetJson outputs it as a JObject, and ToString outputs it as tab-indented text.
 */
using System.Text;
using LansaVan.Core.External.Tools;
using LansaVan.Core.External.Tools.Extensions;
using Newtonsoft.Json.Linq;

namespace LansaVan.Core.Internal.Domain.Entities.Events
{
    internal class TrackingStatusEventEntity : IEventEntity
    {
		private readonly long timestamp;
		private readonly bool trackingAllowed;
		private readonly string inProgress;
		private readonly string code = EventsConstants.TRACKING_STATUS;

		public TrackingStatusEventEntity(bool trackingAllowed, string inProgress)
		{
			timestamp = Time.GetTimestampInMilliseconds();
			this.trackingAllowed = trackingAllowed;
			this.inProgress = inProgress;
		}

		public string GetCode()
		{
			return code;
		}

		public JObject GetJson()
		{
			// Keys are added in the order code, trackingAllowed, timestamp, which differs from the
			// text order below; JObject keeps insertion order when serialized.
			var result = new JObject
			{
				{ "code", code},
				{ "trackingAllowed", trackingAllowed },
				{ "timestamp", timestamp }
			};

			result.AddAsElementOfArrayIfNotNullOrEmpty("inProgress", inProgress);

			return result;
		}

		public override string ToString()
		{
			var sb = new StringBuilder();

			sb.Append("\t code: " + code + "\n");
			sb.Append($"\t timestamp: {timestamp}\n");
			sb.Append($"\t trackingAllowed: {trackingAllowed}\n");
			sb.AppendIfNotNullOrEmpty(inProgress, "\t inProgress: " + inProgress + "\n");

			return sb.ToString().RemoveNewLineSymbolFromEnd();
		}
	}
}
