/*
 * Tracks the active device identifiers, project and user. Each of the three has an active flag, a
 * getter and an activate method. It also supplies the Identifiers and Versions values that
 * IBackend requests take, plus the exclude-events setting.
 */
using LansaVan.Core.Internal.Backends;
using LansaVan.Core.Internal.Backends.Responses.Config;
using LansaVan.Core.Internal.Storages.Entries;

namespace LansaVan.Core.Internal.Managers
{
    internal interface IStateManager
    {
        bool AreDeviceIdentifiersActive { get; }

        bool IsProjectActive { get; }

        bool IsUserActive { get; }

        DeviceIdentifiersEntry GetActiveDeviceIdentifiers();

        void ActivateDeviceIdentifiers(DeviceIdentifiersEntry identifiers);

        ProjectEntry GetActiveProject();

        void ActivateProject(ProjectEntry entry);

        UserEntry GetActiveUser();

        Identifiers GetIdentifiers();

        Versions GetVersion();

        ExcludeEvents GetExclude();

        void ActivateUser(UserEntry userEntry);
    }
}
