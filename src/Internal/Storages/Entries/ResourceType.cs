/*
 * Declares three resource kinds as long-backed values: Earned is 0, Bought is 1 and Spent is 2.
 */
namespace LansaVan.Core.Internal.Storages.Entries
{
    internal enum ResourceType : long
    {
        Earned,
        Bought,
        Spent
    }
}
