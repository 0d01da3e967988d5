/*
 * Records a session id, a level and a boolean cheater flag under the CHEATER code, with a
 * timestamp taken at construction. GetJson writes all five values with no conditional fields, so a
 * false flag or a level of 0 is sent as is. ToString mirrors the same fields one per line.
 */
using LansaVan.Core.External.Tools;
using LansaVan.Core.External.Tools.Extensions;
using Newtonsoft.Json.Linq;
using System.Text;

namespace LansaVan.Core.Internal.Domain.Entities.Events {
	internal class CheaterEventEntity : IEventEntity {
		private readonly long timestamp;
		private readonly long sessionId;
		private readonly long level;
		private readonly bool cheater;
		private readonly string code = EventsConstants.CHEATER;

		public CheaterEventEntity(long sessionId, long level, bool cheater) {
			// The timestamp marks construction, not serialization.
			timestamp = Time.GetTimestampInMilliseconds();
			this.sessionId = sessionId;
			this.level = level;
			this.cheater = cheater;
		}

		public string GetCode() {
			return code;
		}

		public JObject GetJson() {
			return new JObject {
				{ EventParametersConstants.Code, code },
				{ EventParametersConstants.Timestamp, timestamp },
				{ EventParametersConstants.SessionId, sessionId },
				{ EventParametersConstants.Level, level },
				{ EventParametersConstants.Cheater, cheater },
			};
		}

		public override string ToString() {
			var str = new StringBuilder();
			str.Append("\t code: " + code + EventParametersConstants.NewLineSymbol);
			str.Append($"\t timestamp: {timestamp}" + EventParametersConstants.NewLineSymbol);
			str.Append($"\t sessionId: {sessionId}" + EventParametersConstants.NewLineSymbol);
			str.Append($"\t level: {level}" + EventParametersConstants.NewLineSymbol);
			// A bool interpolates as True or False here, while the JSON form holds a JSON boolean.
			str.Append($"\t cheater: {cheater}" + EventParametersConstants.NewLineSymbol);
			return str.ToString().RemoveNewLineSymbolFromEnd();
		}
	}
}
