/*
 * Describes a real-currency payment at a given level and session. The constructor stamps the
 * creation time in milliseconds and keeps the price, order id, product id, currency code and an
 * in-progress string. GetJson and ToString render these as a JObject and as tab-indented text.
 */
using System.Text;
using LansaVan.Core.External.Tools;
using LansaVan.Core.External.Tools.Extensions;
using Newtonsoft.Json.Linq;

namespace LansaVan.Core.Internal.Domain.Entities.Events
{
    internal class RealCurrencyPaymentEventEntity : IEventEntity
    {
		private readonly long timestamp;
		private readonly long sessionId;
		private readonly long level;
		private readonly double price;
		private readonly string orderId;
		private readonly string productId;
		private readonly string currencyCode;
		private readonly string inProgress;
		private readonly string code = EventsConstants.REAL_CURRENCY_PAYMENT;

		public RealCurrencyPaymentEventEntity(long level, long sessionId, double price, string orderId, string productId, string currencyCode, string inProgress)
		{
			timestamp = Time.GetTimestampInMilliseconds();
			this.level = level;
			this.sessionId = sessionId;
			this.price = price;
			this.orderId = orderId;
			this.productId = productId;
			this.currencyCode = currencyCode;
			this.inProgress = inProgress;
        }

		public string GetCode()
		{
			return code;
		}

		public JObject GetJson()
		{
			// productId, orderId and currencyCode are written even when null, which gives JSON
			// null. price stays a double, so 4.99 is emitted as 4.99 with no rounding.
			var result = new JObject
			{
				{ "code", code},
				{ "timestamp", timestamp },
				{ "sessionId", sessionId },
				{ "level", level },
				{ "productId", productId },
				{ "orderId", orderId },
				{ "price", price },
				{ "currencyCode", currencyCode }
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
			sb.Append("\t productId: " + productId + "\n");
			sb.Append("\t orderId: " + orderId + "\n");
			// The interpolated double uses the current culture, so 4.99 may print as 4,99 here,
			// while the JSON form is culture-invariant.
			sb.Append($"\t price: {price}\n");
			sb.Append("\t currencyCode: " + currencyCode + "\n");
			sb.AppendIfNotNullOrEmpty(inProgress, "\t inProgress: " + inProgress + "\n");

			return sb.ToString().RemoveNewLineSymbolFromEnd();
		}
	}
}
