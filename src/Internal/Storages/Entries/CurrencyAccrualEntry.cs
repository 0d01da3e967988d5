/*
 * One stored currency accrual for a user: its type, source, name and amount. Each property is a
 * thin wrapper over DbModel getters and setters whose keys match the currencyAccruals columns in
 * the first schema migration.
 */
using LansaVan.Core.External.Modules.Analytics;
using LansaVan.Core.Internal.Storages;

namespace LansaVan.Core.Internal.Storages.Entries
{
    internal class CurrencyAccrualEntry : DbModel
    {
        public long UserId
        {
            get { return GetLong("userId"); }
            set { SetLong("userId", value); }
        }

        public EAccrualType Type
        {
            // The enum is stored as its numeric value, so renumbering EAccrualType members changes
            // how rows already saved are read.
            get { return (EAccrualType) GetLong("type"); }
            set { SetLong("type", (long) value); }
        }

        public string Source
        {
            get { return GetString("source"); }
            set { SetString("source", value); }
        }

        public string Name
        {
            get { return GetString("name"); }
            set { SetString("name", value); }
        }

        public long Amount
        {
            get { return GetLong("amount"); }
            set { SetLong("amount", value); }
        }
    }
}
