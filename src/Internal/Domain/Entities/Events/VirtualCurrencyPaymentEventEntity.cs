/*
 * Captures a virtual currency purchase as a fixed snapshot. It holds the level, session, amount,
 * id, type, a price per currency and optional progress text, and the timestamp is taken at
 * construction. GetJson always writes code, timestamp, sessionId, level, purchaseAmount,
 * purchaseId and purchaseType. It adds "purchasePrice" only when the price map has at least one
 * entry and "inProgress" only when that text is non-empty. ToString renders the same data as
 * tab-indented lines, with one nested line per currency. The price map is kept by reference rather
 * than copied, so changes to it by the caller after construction show up in both outputs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LansaVan.Core.External.Tools;
using LansaVan.Core.External.Tools.Extensions;
using Newtonsoft.Json.Linq;

namespace LansaVan.Core.Internal.Domain.Entities.Events
{
    internal class VirtualCurrencyPaymentEventEntity : IEventEntity
    {
        private readonly long timestamp;
        private readonly long level;
        private readonly long sessionId;
        /// <summary>
        /// The amount is an int, unlike the long level and session fields.
        /// </summary>
        private readonly int purchaseAmount;
        private readonly string purchaseId;
        private readonly string purchaseType;
        /// <summary>
        /// Maps a currency name to a price, and may be null or empty.
        /// </summary>
        private readonly IReadOnlyDictionary<string, int> purchasePrice;
        private readonly string inProgress;

        private readonly string code = EventsConstants.VIRTUAL_CURRENCY_PAYMENT;

        public VirtualCurrencyPaymentEventEntity(long level,
                                                 long sessionId,
                                                 int purchaseAmount,
                                                 string purchaseId,
                                                 string purchaseType,
                                                 IReadOnlyDictionary<string, int> purchasePrice,
                                                 string inProgress)
        {
            timestamp = Time.GetTimestampInMilliseconds();
            this.level = level;
            this.sessionId = sessionId;
            this.purchaseAmount = purchaseAmount;
            this.purchaseId = purchaseId;
            this.purchaseType = purchaseType;
            this.purchasePrice = purchasePrice;
            this.inProgress = inProgress;
        }

        public string GetCode()
        {
            return code;
        }

        public JObject GetJson()
        {
            var result = new JObject();

            result.Add("code", code);
            result.Add("timestamp", timestamp);
            result.Add("sessionId", sessionId);
            result.Add("level", level);
            result.Add("purchaseAmount", purchaseAmount);
            // The id and type are added unconditionally, unlike purchasePrice and inProgress, so
            // their keys are always present.
            result.Add("purchaseId", purchaseId);
            result.Add("purchaseType", purchaseType);

            // A null or empty map omits the key. Otherwise each currency becomes one property, for
            // example {gold: 100, gems: 5} gives "purchasePrice": {"gold": 100, "gems": 5}.
            // Dictionary keys are unique, so the Add calls cannot collide.
            if (purchasePrice != null && purchasePrice.Count > 0)
            {
                var purchasePriceJson = new JObject();

                foreach (var element in purchasePrice) purchasePriceJson.Add(element.Key, element.Value);

                result.Add("purchasePrice", purchasePriceJson);
            }

            result.AddAsElementOfArrayIfNotNullOrEmpty("inProgress", inProgress);

            return result;
        }

        public override string ToString()
        {
            var result = new StringBuilder();

            result.Append("\t code: " + code + "\n");
            result.Append($"\t timestamp: {timestamp}\n");
            result.Append($"\t sessionId: {sessionId}\n");
            result.Append($"\t level: {level}\n");
            // The id line comes before the amount line here, while the JSON writes the amount
            // before the id.
            result.Append("\t purchaseId: " + purchaseId + "\n");
            result.Append($"\t purchaseAmount: {purchaseAmount}\n");
            result.Append("\t purchaseType: " + purchaseType + "\n");

            // Uses the same null-or-empty test as GetJson, so the text and the JSON show the price
            // block in the same cases.
            if (purchasePrice != null && purchasePrice.Count > 0)
            {
                result.Append("\t purchasePrice: \n");
                // Builds one line per currency, such as "\t\t currency: gold price: 100", joined
                // with "\n". AppendLine then ends the block with Environment.NewLine rather than
                // "\n".
                var purchasePriceStrings = purchasePrice.Select(x => $"\t\t currency: {x.Key} price: {x.Value}")
                                                        .ToArray();
                result.AppendLine(string.Join("\n", purchasePriceStrings));
            }

            // The label string is built even when inProgress is empty, but it is appended only
            // when inProgress has text.
            result.AppendIfNotNullOrEmpty(inProgress, "\t inProgress: " + inProgress + "\n");

            return result.ToString().RemoveNewLineSymbolFromEnd();
        }
    }
}
