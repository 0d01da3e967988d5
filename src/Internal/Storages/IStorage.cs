/*
 * Declares a releasable storage contract that is initialized asynchronously with an app key,
 * exposes an SDK folder path and creates an IRepository for a named table.
 */
using System.Threading.Tasks;
using LansaVan.Core.External.Tools.Inject;

namespace LansaVan.Core.Internal.Storages
{
    internal interface IStorage : IReleasable
    {
        string GetSdkFolderPath();

        bool IsInitialized { get; }
        
        Task Initialize(string appKey);
        
        IRepository<TModel> CreateRepository<TModel>(string tableName) where TModel : DbModel, new();
    }
}
