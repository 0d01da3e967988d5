/*
 * Captures a device description under the DEVICE_INFO code: OS, display metrics, manufacturer and
 * model, time-zone offset, ad tracking flag, identifiers and device type. It holds no session id
 * or level. GetJson writes code and timestamp unconditionally, then adds the other fields through
 * helpers chosen by type: strings by null-or-empty, numbers by default value, and the nullable
 * flag by null. ToString walks the fields in the same order under the matching conditions, except
 * that inProgress is printed as plain text rather than placed in an array.
 */
using LansaVan.Core.External.Tools;
using LansaVan.Core.External.Tools.Extensions;
using Newtonsoft.Json.Linq;
using System.Text;

namespace LansaVan.Core.Internal.Domain.Entities.Events {
	internal class DeviceInfoEventEntity : IEventEntity {
		private readonly long timestamp;
		private readonly string osVersion;
		private readonly string os;
		private readonly long displayPpi;
		private readonly string displayResolution;
		private readonly double displayDiagonal;
		private readonly string manufacturer;
		private readonly string model;
		private readonly int timeZoneOffset;
		/// <summary>
		/// Nullable, so an unknown state stays distinct from an explicit false. Only the null case
		/// is routed through the not-null check, so true and false are handled alike.
		/// </summary>
		private readonly bool? isLimitAdTrackingEnabled;
		private readonly string advertisingId;
		private readonly string uuid;
		private readonly string inProgress;
		/// <summary>
		/// Stored as int but widened to long before the default checks in both GetJson and
		/// ToString.
		/// </summary>
		private readonly int deviceType;
		private readonly string code = EventsConstants.DEVICE_INFO;

		public DeviceInfoEventEntity(string osVersion, string os, long displayPpi, string displayResolution, double displayDiagonal,
			string manufacturer, string model, int timeZoneOffset, bool? isLimitAdTrackingEnabled, string advertisingId, string uuid,
			string inProgress, int deviceType) {
			timestamp = Time.GetTimestampInMilliseconds();
			this.osVersion = osVersion;
			this.os = os;
			this.displayPpi = displayPpi;
			this.displayResolution = displayResolution;
			this.displayDiagonal = displayDiagonal;
			this.manufacturer = manufacturer;
			this.model = model;
			this.timeZoneOffset = timeZoneOffset;
			this.isLimitAdTrackingEnabled = isLimitAdTrackingEnabled;
			this.advertisingId = advertisingId;
			this.uuid = uuid;
			this.inProgress = inProgress;
			this.deviceType = deviceType;
		}

		public string GetCode() {
			return code;
		}

		public JObject GetJson() {
			var resultJson = new JObject { { EventParametersConstants.Code, code }, { EventParametersConstants.Timestamp, timestamp } };
			resultJson.AddIfValueNotNullOrEmpty(EventParametersConstants.OsVersion, osVersion);
			resultJson.AddIfValueNotNullOrEmpty(EventParametersConstants.Os, os);
			resultJson.AddIfValueNotDefault(EventParametersConstants.DisplayPpi, displayPpi);
			resultJson.AddIfValueNotNullOrEmpty(EventParametersConstants.DisplayResolution, displayResolution);
			resultJson.AddIfValueNotDefault(EventParametersConstants.DisplayDiagonal, displayDiagonal);
			resultJson.AddIfValueNotNullOrEmpty(EventParametersConstants.Manufacturer, manufacturer);
			resultJson.AddIfValueNotNullOrEmpty(EventParametersConstants.Model, model);
			// timeZoneOffset is the only field besides code and timestamp added with no condition,
			// so an offset of 0 is still written.
			resultJson.Add(EventParametersConstants.TimeZoneOffset, timeZoneOffset);
			resultJson.AddIfValueNotNull(EventParametersConstants.IsLimitAdTrackingEnabled, isLimitAdTrackingEnabled);
			resultJson.AddIfValueNotNullOrEmpty(EventParametersConstants.AdvertisingId, advertisingId);
			resultJson.AddIfValueNotNullOrEmpty(EventParametersConstants.Uuid, uuid);
			resultJson.AddAsElementOfArrayIfNotNullOrEmpty(EventParametersConstants.InProgress, inProgress);
			// The cast to long sends deviceType through the same long-valued default check as
			// displayPpi, so a deviceType of 0 is handled like an unset long.
			resultJson.AddIfValueNotDefault(EventParametersConstants.DeviceType, (long)deviceType);
			return resultJson;
		}

		public override string ToString() {
			var str = new StringBuilder();
			str.Append("\t code: " + code + EventParametersConstants.NewLineSymbol);
			str.Append($"\t timestamp: {timestamp}" + EventParametersConstants.NewLineSymbol);
			str.AppendIfNotNullOrEmpty(osVersion, "\t osVersion: " + osVersion + EventParametersConstants.NewLineSymbol);
			str.AppendIfNotNullOrEmpty(os, "\t os: " + os + EventParametersConstants.NewLineSymbol);
			str.AppendIfNotDefault(displayPpi, $"\t displayPpi: {displayPpi}" + EventParametersConstants.NewLineSymbol);
			str.AppendIfNotNullOrEmpty(displayResolution, "\t displayResolution: " + displayResolution + EventParametersConstants.NewLineSymbol);
			str.AppendIfNotDefault(displayDiagonal, $"\t displayDiagonal: {displayDiagonal}" + EventParametersConstants.NewLineSymbol);
			str.AppendIfNotNullOrEmpty(manufacturer, "\t manufacturer: " + manufacturer + EventParametersConstants.NewLineSymbol);
			str.AppendIfNotNullOrEmpty(model, "\t model: " + model + EventParametersConstants.NewLineSymbol);
			str.Append($"\t timeZoneOffset: {timeZoneOffset}" + EventParametersConstants.NewLineSymbol);
			// When present, the nullable bool interpolates as True or False.
			str.AppendIfNotNull(isLimitAdTrackingEnabled, $"\t isLimitAdTrackingEnabled: {isLimitAdTrackingEnabled}" + EventParametersConstants.NewLineSymbol);
			str.AppendIfNotNullOrEmpty(advertisingId, "\t advertisingId: " + advertisingId + EventParametersConstants.NewLineSymbol);
			str.AppendIfNotNullOrEmpty(uuid, "\t uuid: " + uuid + EventParametersConstants.NewLineSymbol);
			str.AppendIfNotNullOrEmpty(inProgress, "\t inProgress: " + inProgress + EventParametersConstants.NewLineSymbol);
			str.AppendIfNotDefault((long)deviceType, $"\t deviceType: {deviceType}" + EventParametersConstants.NewLineSymbol);
			return str.ToString().RemoveNewLineSymbolFromEnd();
		}
	}
}
