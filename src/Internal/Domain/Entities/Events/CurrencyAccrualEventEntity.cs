/*
 * Describes currency accrual for a level and session as two two-level maps, bought and earned.
 * Each map is keyed first by an outer key, printed as source, and then by resource name with a
 * long amount. Unlike the other events here, the timestamp comes from the caller rather than the
 * clock, so the caller decides which moment it reflects. GetJson converts both maps into nested
 * JSON objects, and ToString prints them as indented blocks. A null or empty outer map is left out
 * of both outputs.
 */
using LansaVan.Core.External.Tools;
using LansaVan.Core.External.Tools.Extensions;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LansaVan.Core.Internal.Domain.Entities.Events {
	internal class CurrencyAccrualEventEntity : IEventEntity {
		private readonly long timestamp;
		private readonly long level;
		private readonly long sessionId;
		/// <summary>
		/// Outer key maps to an inner map of resource to amount. The outer map may be null, but
		/// every inner map must be non-null because GetJson and ToString iterate it directly.
		/// </summary>
		private readonly IReadOnlyDictionary<string, IReadOnlyDictionary<string, long>> bought;
		private readonly IReadOnlyDictionary<string, IReadOnlyDictionary<string, long>> earned;
		private readonly string code = EventsConstants.CURRENCY_ACCRUAL;

		public CurrencyAccrualEventEntity(long timestamp, long level, long sessionId,
				IReadOnlyDictionary<string, IReadOnlyDictionary<string, long>> bought,
				IReadOnlyDictionary<string, IReadOnlyDictionary<string, long>> earned) {
			// Stored exactly as given; no clock call is made for this event.
			this.timestamp = timestamp;
			this.level = level;
			this.sessionId = sessionId;
			this.bought = bought;
			this.earned = earned;
		}

		public string GetCode() {
			return code;
		}

		public JObject GetJson() {
			var jsonOut = new JObject();
			jsonOut.Add(EventParametersConstants.Code, code);
			jsonOut.Add(EventParametersConstants.Timestamp, timestamp);
			jsonOut.Add(EventParametersConstants.Level, level);
			jsonOut.Add(EventParametersConstants.SessionId, sessionId);


			// Example: bought = {"shop": {"gold": 100, "gems": 5}} becomes a Bought property
			// holding {"shop": {"gold": 100, "gems": 5}}. An empty outer map adds no Bought
			// property, but an empty inner map still yields an empty object under its key.
			if (bought != null && bought.Count > 0) {
				var boughtJson = new JObject();
				foreach (var keyValuePair in bought) {
					var valueJson = new JObject();

					foreach (var keyValuePair1 in keyValuePair.Value) {
						valueJson.Add(keyValuePair1.Key, keyValuePair1.Value);
					}

					boughtJson.Add(keyValuePair.Key, valueJson);
				}
				jsonOut.Add(EventParametersConstants.Bought, boughtJson);
			}

			// earned follows the same shape and rules as bought and is written after it.
			if (earned != null && earned.Count > 0) {
				var earnedJson = new JObject();
				foreach (var keyValuePair in earned) {
					var valueJson = new JObject();
					foreach (var keyValuePair1 in keyValuePair.Value) {
						valueJson.Add(keyValuePair1.Key, keyValuePair1.Value);
					}

					earnedJson.Add(keyValuePair.Key, valueJson);
				}
				jsonOut.Add(EventParametersConstants.Earned, earnedJson);
			}

			return jsonOut;
		}

		public override string ToString() {
			var str = new StringBuilder();
			str.Append("\t code: " + code + EventParametersConstants.NewLineSymbol);
			str.Append($"\t timestamp: {timestamp}" + EventParametersConstants.NewLineSymbol);
			str.Append($"\t sessionId: {sessionId}" + EventParametersConstants.NewLineSymbol);
			str.Append($"\t level: {level}" + EventParametersConstants.NewLineSymbol);
			// earned is printed before bought here, the reverse of the JSON order.
			if (earned != null && earned.Count > 0) {
				str.Append("\t earned:" + EventParametersConstants.NewLineSymbol);
				foreach (var keyValuePair in earned) {
					str.Append("\t\t source: " + keyValuePair.Key + EventParametersConstants.NewLineSymbol);

					str.Append("\t\t resources:" + EventParametersConstants.NewLineSymbol);
					var strings1 = keyValuePair.Value.Select(x => $"\t\t\t resource: {x.Key} amount: {x.Value}").ToArray();
					// Resource lines are joined with NewLineSymbol, so the last line has no
					// separator until AppendLine adds its own line terminator.
					str.AppendLine(string.Join(EventParametersConstants.NewLineSymbol, strings1));
				}
			}
			if (bought != null && bought.Count > 0) {
				str.Append("\t bought:" + EventParametersConstants.NewLineSymbol);

				foreach (var keyValuePair in bought) {
					str.Append("\t\t source: " + keyValuePair.Key + EventParametersConstants.NewLineSymbol);

					str.Append("\t\t resources:" + EventParametersConstants.NewLineSymbol);
					var strings1 = keyValuePair.Value.Select(x => $"\t\t\t resource: {x.Key} amount: {x.Value}").ToArray();
					str.AppendLine(string.Join(EventParametersConstants.NewLineSymbol, strings1));
				}
			}
			return str.ToString().RemoveNewLineSymbolFromEnd();
		}
	}
}
