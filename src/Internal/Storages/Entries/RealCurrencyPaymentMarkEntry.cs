/*
 * Pairs a project id with an order id string, stored in the projectId and orderId columns through
 * DbModel accessors.
 */
namespace LansaVan.Core.Internal.Storages.Entries
{
    internal sealed class RealCurrencyPaymentMarkEntry : DbModel
    {
        public long ProjectId
        {
            get { return GetLong("projectId"); }
            set { SetLong("projectId", value); }
        }

        public string OrderId
        {
            get { return GetString("orderId"); }
            set { SetString("orderId", value); }
        }
    }
}
