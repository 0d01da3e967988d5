/*
 * Holds the active device identifiers, project and user in memory and derives an Identifiers
 * bundle and Versions data from them. Device identifiers and the project can each be activated
 * only once, while the user may be replaced, but only after a project is active. Every getter
 * throws a plain Exception when the entry it needs is missing. Callers must therefore check the
 * Is...Active properties or activate in order: device identifiers and project first, then the
 * user.
 */
using System;
using LansaVan.Core.External.Tools;
using LansaVan.Core.Internal.Logs;
using LansaVan.Core.Internal.Storages.Entries;
using LansaVan.Core.Internal.Parameters;
using LansaVan.Core.Internal.Backends;
using LansaVan.Core.Internal.Backends.Responses;
using LansaVan.Core.Internal.Backends.Responses.Config;

namespace LansaVan.Core.Internal.Managers
{
    internal sealed class StateManager : IStateManager
    {
        private DeviceIdentifiersEntry activeDeviceIdentifiers;
        private ProjectEntry activeProject;
        private UserEntry activeUser;

        /// <summary>
        /// Activation state comes only from whether a field is null; nothing in this class clears
        /// an entry once it is set.
        /// </summary>
        public bool AreDeviceIdentifiersActive => activeDeviceIdentifiers != null;
        public bool IsProjectActive => activeProject != null;
        public bool IsUserActive => activeUser != null;

        public DeviceIdentifiersEntry GetActiveDeviceIdentifiers()
        {
            AssertThatDeviceIdentifiersAreActive();
            return activeDeviceIdentifiers;
        }

        public void ActivateDeviceIdentifiers(DeviceIdentifiersEntry identifiers)
        {
            Ensure.ArgumentNotNull(identifiers, nameof(identifiers));
            // A second activation throws instead of overwriting, even when the same entry is
            // passed again.
            if (activeDeviceIdentifiers != null)
            {
                throw new Exception("Device identifiers already are set!");
            }
            activeDeviceIdentifiers = identifiers;
        }

        public ProjectEntry GetActiveProject()
        {
            AssertThatProjectIsActive();
            return activeProject;
        }

        public void ActivateProject(ProjectEntry entry)
        {
            Ensure.ArgumentNotNull(entry, nameof(entry));
            if (activeProject != null)
            {
                throw new Exception("Project already active!");
            }
            activeProject = entry;
        }

        public UserEntry GetActiveUser()
        { 
            AssertThatUserIsActive();
            return activeUser;
        }

        public Identifiers GetIdentifiers()
        {
            // All three checks run first, so the first missing piece throws with its own message
            // before anything is read.
            AssertThatProjectIsActive();
            AssertThatUserIsActive();
            AssertThatDeviceIdentifiersAreActive();

            var deviceIdentifiersEntry = GetActiveDeviceIdentifiers();
            var project = GetActiveProject();
            var user = GetActiveUser();

            return new Identifiers(
                project.ApplicationId,
                deviceIdentifiersEntry.DeviceIdentifier,
                deviceIdentifiersEntry.PreviousDeviceIdentifier,
                user.CrossPlatformId,
                user.PreviousCrossPlatformId,
                user.LansavanId,
                user.CrossPlatformLansavanId,
                user.LansavanIdTimestamp);
        }
        
        public Versions GetVersion()
        {
            AssertThatProjectIsActive();
            var currentProject = GetActiveProject();

            // ExcludeVersion parses the project's ExcludeJson again on every call.
            return new Versions
            {
                SdkVersion = VersionParameters.SdkVersion,
                SdkCodeVersion = VersionParameters.SdkCodeVersion,
                ApplicationVersion = currentProject.ApplicationVersion,
                ApplicationBuildVersion = currentProject.ApplicationBuildVersion,
                ExcludeVersion = new ExcludeEvents(currentProject.ExcludeJson).Version
            };
        }

        public ExcludeEvents GetExclude()
        {
            // No explicit assertion is needed, because GetActiveProject throws when no project is
            // active.
            return new ExcludeEvents(GetActiveProject().ExcludeJson);
        }

        public void ActivateUser(UserEntry entry)
        {
            Ensure.ArgumentNotNull(entry, nameof(entry));
            AssertThatProjectIsActive();
            // Unlike the other activations, this overwrites any existing user, so the active user
            // can be switched.
            activeUser = entry;
        }

        private void AssertThatProjectIsActive()
        {
            if (!IsProjectActive)
            {
                throw new Exception("Project not active!");
            }
        }
        
        private void AssertThatUserIsActive()
        {
            if (!IsUserActive)
            {
                throw new Exception("User not active!");
            }
        }

        private void AssertThatDeviceIdentifiersAreActive()
        {
            if (!AreDeviceIdentifiersActive)
            {
                throw new Exception("Device identifiers are not set!");
            }
        }
    }
}
