/*
 * Per-user row holding a single clearMark flag, read and written through DbModel bool accessors.
 */
namespace LansaVan.Core.Internal.Storages.Entries
{
    internal sealed class UserParametersInfoEntry : DbModel
    {
        public long UserId
        {
            get { return GetLong("userId"); }
            set { SetLong("userId", value); }
        }

        public bool ClearMark
        {
            get { return GetBool("clearMark"); }
            set { SetBool("clearMark", value); }
        }
    }
}
