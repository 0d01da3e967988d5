/*
 * Tries a migration for an app key; the migration object is releasable.
 */
using LansaVan.Core.External.Tools.Inject;
using System.Threading.Tasks;

namespace LansaVan.Core.Internal.Migrations
{
    internal interface ISdkMigration : IReleasable
    {
        Task TryMigrateSdk(string appKey);
    }
}
