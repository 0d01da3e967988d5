using LansaVan.Core.External.Modules.UserCard;

namespace LansaVan.Core.Internal.Modules.UserCard.Restriction
{
    /// <summary>
    /// The restriction layer of the user card stack: checks each call before the logic layer.
    /// </summary>
    internal interface IRestrictionUserCardModule : IUserCardModule
    {
    }
}
