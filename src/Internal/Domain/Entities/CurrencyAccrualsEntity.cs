/*
 * Immutable snapshot of one user's currency accruals, set once in the constructor. It holds the
 * session id and timestamp of the last update, and bought and earned amounts as nested read-only
 * dictionaries keyed by two strings. No field can be reassigned after construction.
 */
using System.Collections.Generic;

namespace LansaVan.Core.Internal.Domain.Entities
{
    internal class CurrencyAccrualsEntity
    {
        public readonly long UserId;
        public readonly long UpdateSessionId;
        public readonly long UpdateTimestamp;
        public readonly IReadOnlyDictionary<string, IReadOnlyDictionary<string, long>> Bought;
        public readonly IReadOnlyDictionary<string, IReadOnlyDictionary<string, long>> Earned;

        public CurrencyAccrualsEntity(long userid, long updateSessionId, long updateTimestamp,
            IReadOnlyDictionary<string, IReadOnlyDictionary<string, long>> bought,
            IReadOnlyDictionary<string, IReadOnlyDictionary<string, long>> earned)
        {
            UserId = userid;
            UpdateSessionId = updateSessionId;
            UpdateTimestamp = updateTimestamp;
            Bought = bought;
            Earned = earned;
        }

        /// <summary>
        /// True only when both outer dictionaries have no keys. The inner maps are not inspected,
        /// so an outer key that maps to an empty inner map still counts as non-empty. A null Bought
        /// or Earned throws here.
        /// </summary>
        public bool IsEmpty => Bought.Count == 0 && Earned.Count == 0;
    }
}
