/*
 * Snapshots a resource balance for a session and level under the CURRENT_BALANCE code, with the
 * timestamp taken at construction. The constructor requires the balance map. GetJson flattens it
 * into one JSON object of resource name to amount, and ToString lists it one resource per line
 * beneath the fixed fields.
 */
using LansaVan.Core.External.Tools;
using LansaVan.Core.External.Tools.Extensions;
using Newtonsoft.Json.Linq;
using System.Text;

using System.Collections.Generic;
using System.Linq;

namespace LansaVan.Core.Internal.Domain.Entities.Events {
	internal class CurrentBalanceEventEntity : IEventEntity {
		private readonly long timestamp;
		private readonly long sessionId;
		private readonly long level;
		private readonly IReadOnlyDictionary<string, long> balance;
		private readonly string code = EventsConstants.CURRENT_BALANCE;

		public CurrentBalanceEventEntity(long sessionId, long level, IReadOnlyDictionary<string, long> balance) {
			// balance is checked through Ensure.ArgumentNotNull before any field is set; an empty
			// map passes this check.
			Ensure.ArgumentNotNull(balance, nameof(balance));

			timestamp = Time.GetTimestampInMilliseconds();
			this.sessionId = sessionId;
			this.level = level;
			this.balance = balance;
		}

		public string GetCode() {
			return code;
		}

		public JObject GetJson() {
			var jObject = new JObject();
			jObject.Add(EventParametersConstants.Code, code);
			jObject.Add(EventParametersConstants.Timestamp, timestamp);
			jObject.Add(EventParametersConstants.SessionId, sessionId);
			jObject.Add(EventParametersConstants.Level, level);
			// An empty balance leaves out the Balance property entirely. For example, {"gold":
			// 250} becomes Balance: {"gold": 250}.
			if (balance != null && balance.Count > 0) {
				var balanceJson = new JObject();
				foreach( var  item in balance ) {
					balanceJson.Add(item.Key, item.Value);
				}
				jObject.Add(EventParametersConstants.Balance, balanceJson);
			}
			return jObject;
		}

		public override string ToString() {
			var str = new StringBuilder();
			str.Append("\t code: " + code + EventParametersConstants.NewLineSymbol);
			str.Append($"\t timestamp: {timestamp}" + EventParametersConstants.NewLineSymbol);
			str.Append($"\t sessionId: {sessionId}" + EventParametersConstants.NewLineSymbol);
			str.Append($"\t level: {level}" + EventParametersConstants.NewLineSymbol);
			if (balance != null && balance.Count > 0) {
				str.Append("\t balance: " + EventParametersConstants.NewLineSymbol);
				// Each entry becomes a line such as two tabs followed by resource: gold amount:
				// 250.
				var strings = balance.Select(x => $"\t\t resource: {x.Key} amount: {x.Value}").ToArray();
				str.AppendLine(string.Join(EventParametersConstants.NewLineSymbol, strings));
			}
			return str.ToString().RemoveNewLineSymbolFromEnd();
		}

	}
}
