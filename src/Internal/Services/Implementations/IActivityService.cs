/*
 * Tracks sessions: StartActivity returns a bool and StopActivity a long. The active flag and
 * session id are readable, and a user's session id is looked up by user id.
 */
using LansaVan.Core.External.Tools.Inject;

namespace LansaVan.Core.Internal.Services.Implementations
{
    internal interface IActivityService : IReleasable
    {
        bool IsActive { get; }

        long SessionId { get; }

        bool StartActivity();

        long StopActivity();

        void UpdateLastForegroundCheckTime();

        long GetSessionIdOfUser(long userId);
    }
}
