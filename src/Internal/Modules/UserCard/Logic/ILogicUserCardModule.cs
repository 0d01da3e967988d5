/*
 * Adds to the public user card module the same initialized, tracking and session flags and
 * exclude-events access that the internal analytics module has.
 */
using LansaVan.Core.Internal.Backends.Responses.Config;
using LansaVan.Core.External.Modules.UserCard;

namespace LansaVan.Core.Internal.Modules.UserCard.Logic
{
    internal interface ILogicUserCardModule : IUserCardModule
    {
        bool IsInitialized { get; }

        bool IsTrackingAvailable { get; }

        bool IsSessionActive { get; }

        ExcludeEvents GetExcludeEvents();
    }
}
