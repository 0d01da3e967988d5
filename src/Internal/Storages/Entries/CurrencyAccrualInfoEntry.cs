/*
 * Per-user record of when currency accruals were last updated, holding a timestamp and a session
 * id. Its keys match the currencyAccrualsInfo columns created by the first schema migration.
 */
using LansaVan.Core.Internal.Storages;

namespace LansaVan.Core.Internal.Storages.Entries
{
    internal class CurrencyAccrualInfoEntry : DbModel
    {
        public long UserId
        {
            get { return GetLong("userId"); }
            set { SetLong("userId", value); }
        }

        public long UpdateTimestamp
        {
            get { return GetLong("updateTimestamp"); }
            set { SetLong("updateTimestamp", value); }
        }
        
        public long UpdateSessionId
        {
            get { return GetLong("updateSessionId"); }
            set { SetLong("updateSessionId", value); }
        }
    }
}
