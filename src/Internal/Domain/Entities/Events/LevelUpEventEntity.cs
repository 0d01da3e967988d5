/*
 * Records a level-up for a session with a construction-time timestamp and four resource maps: the
 * current balance, plus what was spent, earned and bought. Only balance is required by the
 * constructor. GetJson writes code, timestamp, level and session, then each non-empty map as its
 * own flat object of resource to amount, in the order balance, spent, earned, bought, followed by
 * inProgress. ToString prints the same blocks in the same order for logs.
 */
using LansaVan.Core.External.Tools;
using LansaVan.Core.External.Tools.Extensions;
using Newtonsoft.Json.Linq;
using System.Text;

using System.Collections.Generic;
using System.Linq;

namespace LansaVan.Core.Internal.Domain.Entities.Events {
	internal class LevelUpEventEntity : IEventEntity {
		private readonly long timestamp;
		private readonly long level;
		private readonly long sessionId;
		private readonly IReadOnlyDictionary<string, long> balance;
		/// <summary>
		/// spent, earned and bought are not checked by the constructor and may be null or empty.
		/// Either case leaves that block out of both outputs.
		/// </summary>
		private readonly IReadOnlyDictionary<string, long> spent;
		private readonly IReadOnlyDictionary<string, long> earned;
		private readonly IReadOnlyDictionary<string, long> bought;
		private readonly string inProgress;
		private readonly string code = EventsConstants.LEVEL_UP;

		public LevelUpEventEntity(long level, long sessionId, IReadOnlyDictionary<string, long> balance,
			IReadOnlyDictionary<string, long> spent, IReadOnlyDictionary<string, long> earned, IReadOnlyDictionary<string, long> bought, string inProgress) {
			// Only balance goes through the Ensure check; the other maps are stored unchecked.
			Ensure.ArgumentNotNull(balance, nameof(balance));

			timestamp = Time.GetTimestampInMilliseconds();
			this.level = level;
			this.sessionId = sessionId;
			this.balance = balance;
			this.spent = spent;
			this.earned = earned;
			this.bought = bought;
			this.inProgress = inProgress;
		}

		public string GetCode() {
			return code;
		}

		public JObject GetJson() {
			var json = new JObject();
			json.Add(EventParametersConstants.Code, code);
			json.Add(EventParametersConstants.Timestamp, timestamp);
			json.Add(EventParametersConstants.Level, level);
			json.Add(EventParametersConstants.SessionId, sessionId);
			// Example: balance {"gold": 40} with spent {"gold": 10} yields Balance {"gold": 40}
			// and Spent {"gold": 10}. Each map is written independently, and nothing here relates
			// their amounts to one another.
			if (balance != null && balance.Count > 0) {
				var balanceJson = new JObject();
				foreach (var item in balance) {
					balanceJson.Add(item.Key, item.Value);
				}
				json.Add(EventParametersConstants.Balance, balanceJson);
			}
			if (spent != null && spent.Count > 0) {
				var spentJson = new JObject();
				foreach (var item in spent) {
					spentJson.Add(item.Key, item.Value);
				}
				json.Add(EventParametersConstants.Spent, spentJson);
			}
			if (earned != null && earned.Count > 0) {
				var earnedJson = new JObject();
				foreach (var item in earned) {
					earnedJson.Add(item.Key, item.Value);
				}
				json.Add(EventParametersConstants.Earned, earnedJson);
			}
			if (bought != null && bought.Count > 0) {
				var boughtJson = new JObject();
				foreach (var item in bought) {
					boughtJson.Add(item.Key, item.Value);
				}
				json.Add(EventParametersConstants.Bought, boughtJson);
			}
			// inProgress is written last, after all resource blocks.
			json.AddAsElementOfArrayIfNotNullOrEmpty(EventParametersConstants.InProgress, inProgress);
			return json;
		}

		public override string ToString() {
			var str = new StringBuilder();
			str.Append("\t code: " + code + EventParametersConstants.NewLineSymbol);
			str.Append($"\t timestamp: {timestamp}" + EventParametersConstants.NewLineSymbol);
			str.Append($"\t sessionId: {sessionId}" + EventParametersConstants.NewLineSymbol);
			str.Append($"\t level: {level}" + EventParametersConstants.NewLineSymbol);
			// Each block is a header line followed by one line per resource, joined with
			// NewLineSymbol and closed by AppendLine.
			if (balance != null && balance.Count > 0) {
				str.Append("\t balance: " + EventParametersConstants.NewLineSymbol);
				var strings = balance.Select(x => $"\t\t resource: {x.Key} amount: {x.Value}").ToArray();
				str.AppendLine(string.Join(EventParametersConstants.NewLineSymbol, strings));
			}
			if (spent != null && spent.Count > 0) {
				str.Append("\t spent: " + EventParametersConstants.NewLineSymbol);
				var strings = spent.Select(x => $"\t\t resource: {x.Key} amount: {x.Value}").ToArray();
				str.AppendLine(string.Join(EventParametersConstants.NewLineSymbol, strings));
			}
			if (earned != null && earned.Count > 0) {
				str.Append("\t earned: " + EventParametersConstants.NewLineSymbol);
				var strings = earned.Select(x => $"\t\t resource: {x.Key} amount: {x.Value}").ToArray();
				str.AppendLine(string.Join(EventParametersConstants.NewLineSymbol, strings));
			}
			if (bought != null && bought.Count > 0) {
				str.Append("\t bought: " + EventParametersConstants.NewLineSymbol);
				var strings = bought.Select(x => $"\t\t resource: {x.Key} amount: {x.Value}").ToArray();
				str.AppendLine(string.Join(EventParametersConstants.NewLineSymbol, strings));
			}
			str.AppendIfNotNullOrEmpty(inProgress, "\t inProgress: " + inProgress + EventParametersConstants.NewLineSymbol);
			// The final NewLineSymbol is stripped before the text is returned.
			return str.ToString().RemoveNewLineSymbolFromEnd();
		}
	}
}
