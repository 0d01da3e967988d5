/*
 * Carries a caller-named custom event for a level and session, with an optional map of loosely
 * typed parameters and optional in-progress text. The timestamp is taken at construction. GetJson
 * always writes code, timestamp, session, level and name, then adds the parameters and inProgress
 * through conditional paths. ToString lists the same data for logs.
 */
using LansaVan.Core.External.Tools;
using LansaVan.Core.External.Tools.Extensions;
using Newtonsoft.Json.Linq;
using System.Text;

using System.Collections.Generic;
using System.Linq;

namespace LansaVan.Core.Internal.Domain.Entities.Events {
	internal class CustomEventEntity : IEventEntity {
		private readonly long timestamp;
		private readonly long level;
		private readonly long sessionId;
		private readonly string name;
		/// <summary>
		/// Values are typed as object, so each one is converted on its own during serialization
		/// instead of being added directly.
		/// </summary>
		private readonly IReadOnlyDictionary<string, object> parameters;
		private readonly string inProgress;
		private readonly string code = EventsConstants.CUSTOM_EVENT;

		public CustomEventEntity(long level, long sessionId, string name, IReadOnlyDictionary<string, object> parameters, string inProgress) {
			timestamp = Time.GetTimestampInMilliseconds();
			this.level = level;
			this.sessionId = sessionId;
			this.name = name;
			this.parameters = parameters;
			this.inProgress = inProgress;
		}

		public string GetCode() {
			return code;
		}

		public JObject GetJson() {
			var json = new JObject();
			json.Add(EventParametersConstants.Code, code);
			json.Add(EventParametersConstants.Timestamp, timestamp);
			json.Add(EventParametersConstants.SessionId, sessionId);
			json.Add(EventParametersConstants.Level, level);
			// name uses a plain Add rather than a conditional helper, unlike parameters and
			// inProgress.
			json.Add(EventParametersConstants.Name, name);
			if (parameters != null && parameters.Count > 0) {
				var parameterJson = new JObject();
				foreach (var item in parameters) {
					// Keys are unique in the source dictionary, so this nested object never
					// receives a duplicate property, which JObject.Add would reject.
					parameterJson.AddBoxedPrimitive(item.Key, item.Value);
				}
				json.Add(EventParametersConstants.Parameters, parameterJson);
			}
			json.AddAsElementOfArrayIfNotNullOrEmpty(EventParametersConstants.InProgress, inProgress);
			return json;
		}

		public override string ToString() {
			var str = new StringBuilder();
			str.Append("\t code: " + code + EventParametersConstants.NewLineSymbol);
			str.Append($"\t timestamp: {timestamp}" + EventParametersConstants.NewLineSymbol);
			str.Append($"\t sessionId: {sessionId}" + EventParametersConstants.NewLineSymbol);
			str.Append($"\t level: {level}" + EventParametersConstants.NewLineSymbol);
			str.Append("\t name: " + name + EventParametersConstants.NewLineSymbol);
			if (parameters != null && parameters.Count > 0) {
				str.Append("\t parameters: " + EventParametersConstants.NewLineSymbol);
				// A null parameter value interpolates as empty text, giving for example key: mode
				// value: with nothing after it.
				var strings = parameters.Select(x => $"\t\t key: {x.Key} value: {x.Value}").ToArray();
				str.AppendLine(string.Join(EventParametersConstants.NewLineSymbol, strings));
			}
			str.AppendIfNotNullOrEmpty(inProgress, "\t inProgress: " + inProgress + EventParametersConstants.NewLineSymbol);
			return str.ToString().RemoveNewLineSymbolFromEnd();
		}
	}
}
