/*
 * Represents the start of a session at a given level. It stamps the creation time in milliseconds,
 * and GetJson and ToString output the code, timestamp, sessionId and level, plus the in-progress
 * string when the helpers include it.
 */
using System.Text;
using LansaVan.Core.External.Tools;
using LansaVan.Core.External.Tools.Extensions;
using Newtonsoft.Json.Linq;

namespace LansaVan.Core.Internal.Domain.Entities.Events
{
    internal class SessionStartEventEntity : IEventEntity
    {
		private readonly long timestamp;
		private readonly long sessionId;
		private readonly long level;
		private readonly string inProgress;
		private readonly string code = EventsConstants.SESSION_START;

		/// <summary>
		/// The arguments are sessionId then level, both long, so the compiler cannot catch them
		/// being passed in the wrong order.
		/// </summary>
		public SessionStartEventEntity(long sessionId, long level, string inProgress)
		{
			timestamp = Time.GetTimestampInMilliseconds();
			this.sessionId = sessionId;
			this.level = level;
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
				{ "level", level }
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
			sb.AppendIfNotNullOrEmpty(inProgress, "\t inProgress: " + inProgress + "\n");

			// Every appended line ends with "\n", and the final one is handed to
			// RemoveNewLineSymbolFromEnd.
			return sb.ToString().RemoveNewLineSymbolFromEnd();
		}
	}
}
