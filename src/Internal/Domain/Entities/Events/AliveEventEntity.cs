/*
 * Holds only a session id and the construction-time timestamp under the ALIVE code. GetJson emits
 * exactly three properties: code, timestamp and sessionId. ToString prints those same three as
 * tab-indented lines.
 */
using LansaVan.Core.External.Tools;
using LansaVan.Core.External.Tools.Extensions;
using Newtonsoft.Json.Linq;
using System.Text;

namespace LansaVan.Core.Internal.Domain.Entities.Events {
	internal class AliveEventEntity : IEventEntity {
		private readonly long timestamp;
		private readonly long sessionId;
		private readonly string code = EventsConstants.ALIVE;

		public AliveEventEntity(long sessionId) {
			// The timestamp is taken from the clock here, so it reflects when this instance was
			// created.
			timestamp = Time.GetTimestampInMilliseconds();
			this.sessionId = sessionId;
		}

		public string GetCode() {
			return code;
		}

		public JObject GetJson() {
			return new JObject {
				{ EventParametersConstants.Code, code },
				{ EventParametersConstants.Timestamp, timestamp },
				{ EventParametersConstants.SessionId, sessionId },
			};
		}

		public override string ToString() {
			var str = new StringBuilder();
			str.Append("\t code: " + code + EventParametersConstants.NewLineSymbol);
			str.Append($"\t timestamp: {timestamp}" + EventParametersConstants.NewLineSymbol);
			str.Append($"\t sessionId: {sessionId}" + EventParametersConstants.NewLineSymbol);
			// The last NewLineSymbol is stripped so the output has no trailing break.
			return str.ToString().RemoveNewLineSymbolFromEnd();
		}
	}
}
