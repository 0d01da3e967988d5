/*
 * Records whether the session's user is flagged as a tester at a given level, stamped with the
 * creation time in milliseconds. It renders this as a JObject and as tab-indented text, and it has
 * no in-progress field.
 */
using System.Text;
using LansaVan.Core.External.Tools;
using LansaVan.Core.External.Tools.Extensions;
using Newtonsoft.Json.Linq;

namespace LansaVan.Core.Internal.Domain.Entities.Events
{
    internal class TesterEventEntity : IEventEntity
    {
		private readonly long timestamp;
		private readonly long sessionId;
		private readonly long level;
		private readonly bool tester;
		private readonly string code = EventsConstants.TESTER;

		public TesterEventEntity(long sessionId, long level, bool tester)
		{
			timestamp = Time.GetTimestampInMilliseconds();
			this.sessionId = sessionId;
			this.level = level;
			this.tester = tester;
		}
		
		public string GetCode()
		{
			return code;
		}

		public JObject GetJson()
		{
			// Every field other than code is a value type, so none can be null, and the object is
			// returned without conditional additions.
			return new JObject
			{
				{ "code", code },
				{ "timestamp", timestamp },
				{ "sessionId", sessionId },
				{ "level", level },
				{ "tester", tester }
			};
		}

		public override string ToString()
		{
			var sb = new StringBuilder();

			sb.Append("\t code: " + code + "\n");
			sb.Append($"\t timestamp: {timestamp}\n");
			sb.Append($"\t sessionId: {sessionId}\n");
			sb.Append($"\t level: {level}\n");
			// A bool prints as True or False in this text, but as true or false in the JSON.
			sb.Append($"\t tester: {tester}\n");

			return sb.ToString().RemoveNewLineSymbolFromEnd();
		}
	}
}
