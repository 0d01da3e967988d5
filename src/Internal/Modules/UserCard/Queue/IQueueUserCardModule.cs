using LansaVan.Core.External.Modules.UserCard;

namespace LansaVan.Core.Internal.Modules.UserCard.Queue
{
    /// <summary>
    /// The queue layer of the user card stack: the module that callers get.
    /// </summary>
    internal interface IQueueUserCardModule : IUserCardModule
    {
    }
}
