/*
 * Declares a single parameterless void Migrate call; the interface has no access modifier, so it
 * is internal by default.
 */
namespace LansaVan.Core.Internal.Storages.Migration
{
    interface IMigrator
    {
        void Migrate();
    }
}
