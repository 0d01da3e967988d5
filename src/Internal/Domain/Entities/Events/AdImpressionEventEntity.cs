/*
 * Represents one ad impression as an immutable event. The constructor stamps the creation time in
 * milliseconds and captures the session, ad network, revenue, placement, unit and in-progress
 * text. GetJson turns these into a flat JSON object, and ToString gives a tab-indented multi-line
 * form for logging. GetCode returns the fixed AD_IMPRESSION code. Neither output method changes
 * state, so both can be called any number of times.
 */
using LansaVan.Core.External.Tools;
using LansaVan.Core.External.Tools.Extensions;
using Newtonsoft.Json.Linq;
using System.Text;

namespace LansaVan.Core.Internal.Domain.Entities.Events {
	internal class AdImpressionEventEntity : IEventEntity {
		private readonly long timestamp;
		private readonly long sessionId;
		private readonly string network;
		private readonly double revenue;
		private readonly string placement;
		private readonly string unit;
		private readonly string inProgress;
		/// <summary>
		/// Code and source are fixed for every instance; only the constructor arguments differ
		/// between impressions.
		/// </summary>
		private readonly string code = EventsConstants.AD_IMPRESSION;
		private readonly string source = "sdk";

		public AdImpressionEventEntity(long sessionId, string network, double revenue, string placement, string unit, string inProgress) {
			// The timestamp records when the entity was built, not when it is later serialized.
			timestamp = Time.GetTimestampInMilliseconds();
			this.sessionId = sessionId;
			this.network = network;
			this.revenue = revenue;
			this.placement = placement;
			this.unit = unit;
			this.inProgress = inProgress;
		}

		public string GetCode() {
			return code;
		}

		public JObject GetJson() {
			var result = new JObject {
				{ EventParametersConstants.Code, code },
				{ EventParametersConstants.Timestamp, timestamp },
				{ EventParametersConstants.SessionId, sessionId },
			};
			// Code, timestamp and session id are written above with no condition. Source,
			// placement and unit go through the conditional helper, while network and revenue use
			// a plain Add.
			result.AddIfValueNotNullOrEmpty(EventParametersConstants.Source, source);
			result.Add(EventParametersConstants.AdNetwork, network);
			result.AddIfValueNotNullOrEmpty(EventParametersConstants.Placement, placement);
			result.AddIfValueNotNullOrEmpty(EventParametersConstants.AdUnit, unit);
			result.Add(EventParametersConstants.Revenue, revenue);
			// inProgress goes to the array helper rather than being added as a plain string
			// property.
			result.AddAsElementOfArrayIfNotNullOrEmpty(EventParametersConstants.InProgress, inProgress);
			return result;
		}

		public override string ToString() {
			var str = new StringBuilder();
			str.Append("\t code: " + code + EventParametersConstants.NewLineSymbol);
			str.Append($"\t timestamp: {timestamp}" + EventParametersConstants.NewLineSymbol);
			str.Append($"\t sessionId: {sessionId}" + EventParametersConstants.NewLineSymbol);
			str.Append("\t network: " + network + EventParametersConstants.NewLineSymbol);
			str.Append($"\t revenue: {revenue}" + EventParametersConstants.NewLineSymbol);
			str.AppendIfNotNullOrEmpty(source, "\t source: " + source + EventParametersConstants.NewLineSymbol);
			str.AppendIfNotNullOrEmpty(placement, "\t placement: " + placement + EventParametersConstants.NewLineSymbol);
			str.AppendIfNotNullOrEmpty(unit, "\t unit: " + unit + EventParametersConstants.NewLineSymbol);
			// Every appended line ends with NewLineSymbol; the trailing one is stripped so the
			// text ends on the last field.
			return str.ToString().RemoveNewLineSymbolFromEnd();
		}
	}
}
