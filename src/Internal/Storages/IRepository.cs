/*
 * Declares a generic storage contract for DbModel subtypes that have a parameterless constructor.
 * Get looks entries up by a long id, while Contains, Update and Remove take a whole entry, and
 * Remove returns a bool.
 */
namespace LansaVan.Core.Internal.Storages
{
    internal interface IRepository<TModel> where TModel : DbModel, new()
    {
        TModel[] GetAll();
        
        TModel Get(long id);

        bool Contains(TModel entry);

        void Add(TModel entry);

        void Update(TModel entry);
        
        bool Remove(TModel entry);

        void Clear();
    }
}
