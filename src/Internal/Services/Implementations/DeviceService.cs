/*
 * Manages the device's stored identifiers, passes device and display info through from the
 * platform, and keeps a record of the SDK version last seen. TryUpdateDeviceId has to run before
 * GetDeviceId or GetUuid, because those read the identifiers it activates in the state manager,
 * and a second call throws. Only the first entry of the identifier repository and of the SDK tools
 * repository is read, and a new one is added only when none exists.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using LansaVan.Core.Internal;
using LansaVan.Core.Internal.Logs;
using LansaVan.Core.Internal.Storages;
using LansaVan.Core.Internal.Managers;
using LansaVan.Core.Internal.Platforms;
using LansaVan.Core.External.Tools;
using LansaVan.Core.External.Tools.Inject;
using LansaVan.Core.Internal.Parameters;
using LansaVan.Core.Internal.Domain.Entities;
using LansaVan.Core.Internal.Domain.Entries.Analytics;
using LansaVan.Core.Internal.Storages.Entries;
using LansaVan.Core.External.Resources;
using LansaVan.Core.External.Modules.Analytics;

#pragma warning disable 1591

namespace LansaVan.Core.Internal.Services.Implementations
{
    /// <summary>
    /// Result of CheckSdkVersionChanges: the previously stored version, or "0.0.0" on first
    /// install, and the current one.
    /// </summary>
    internal class SdkVersions
    {
        public string Prev;
        public string Current;

        public SdkVersions(string prev, string current)
        {
            Prev = prev;
            Current = current;
        }
    }

    internal class DeviceService : IDeviceService, IReleasable
    {
        private IStateManager stateManager;
        private IRepository<DeviceIdentifiersEntry> deviceIdentifiersRepository;
        private IPlatform platform;
        private IRepository<SdkToolsEntry> sdkToolsRepository;
        
        /// <summary>
        /// coppaManager is only checked for null here; CoppaControlEnable calls the platform
        /// directly.
        /// </summary>
        public DeviceService(IStateManager stateManager, IRepository<DeviceIdentifiersEntry> deviceIdentifiersRepository, IPlatform platform, ICoppaManager coppaManager, IRepository<SdkToolsEntry> sdkToolsRepository)
        {
            Ensure.ArgumentNotNull(stateManager, nameof(stateManager));
            Ensure.ArgumentNotNull(deviceIdentifiersRepository, nameof(deviceIdentifiersRepository));
            Ensure.ArgumentNotNull(platform, nameof(platform));
            Ensure.ArgumentNotNull(coppaManager, nameof(coppaManager));
            Ensure.ArgumentNotNull(sdkToolsRepository, nameof(sdkToolsRepository));

            this.stateManager = stateManager;
            this.deviceIdentifiersRepository = deviceIdentifiersRepository;
            this.platform = platform;
            this.sdkToolsRepository = sdkToolsRepository;
        }

        public void CoppaControlEnable()
        {
            platform.CoppaControlEnable();
        }

        /// <summary>
        /// Returns true when the stored identifiers were created or changed. Example: with no
        /// stored entry and an empty platform id, a new GUID becomes both Uuid and DeviceIdentifier
        /// and the result is true; with stored id "A" and platform id "B", "A" moves to
        /// PreviousDeviceIdentifier and the result is true; an empty platform id on a later run
        /// keeps the stored id and returns false.
        /// </summary>
        public bool TryUpdateDeviceId()
        {
            // Activation is allowed once; a repeat call throws before touching the repository.
            if (stateManager.AreDeviceIdentifiersActive)
            {
                throw new Exception("Device identifiers already active!");
            }

            bool isUpdateRequired = false;

            var deviceInfo = platform.GetDeviceInfo();
            var deviceIdentifier = deviceIdentifiersRepository.GetAll().FirstOrDefault();
            if (deviceIdentifier == null)
            {
                var uuid = Guid.NewGuid().ToString();
                
                deviceIdentifier = new DeviceIdentifiersEntry
                {
                    Uuid = uuid,
                    DeviceIdentifier = String.IsNullOrEmpty(deviceInfo.DeviceIdentifier) ? uuid : deviceInfo.DeviceIdentifier,
                };
                deviceIdentifiersRepository.Add(deviceIdentifier);
                isUpdateRequired = true;
            }
            else if (!String.IsNullOrEmpty(deviceInfo.DeviceIdentifier) && deviceIdentifier.DeviceIdentifier != deviceInfo.DeviceIdentifier)
            {
                deviceIdentifier.PreviousDeviceIdentifier = deviceIdentifier.DeviceIdentifier;
                deviceIdentifier.DeviceIdentifier = deviceInfo.DeviceIdentifier;
                deviceIdentifiersRepository.Update(deviceIdentifier);
                isUpdateRequired = true;
            }
            // Activation happens on every path that gets this far, including when nothing changed,
            // so GetDeviceId and GetUuid work afterwards.
            stateManager.ActivateDeviceIdentifiers(deviceIdentifier);
            return isUpdateRequired;
        }

        public string GetDeviceId()
        {
            return stateManager.GetActiveDeviceIdentifiers().DeviceIdentifier;
        }

        public string GetUuid()
        {
            return stateManager.GetActiveDeviceIdentifiers().Uuid;
        }

        public DeviceInfo GetDeviceInfo()
        {
            return platform.GetDeviceInfo();
        }

        /// <summary>
        /// ConfigureAwait(false) lets the continuation run without returning to the caller's
        /// synchronization context.
        /// </summary>
        public async Task<DisplayInfo> GetDisplayInfo()
        {
            return await platform.GetDisplayInfo().ConfigureAwait(false);
        }

        /// <summary>
        /// Later calls that use the state manager, identifier repository or platform fail on a null
        /// field.
        /// </summary>
        public void Release()
        {
            stateManager = null;
            deviceIdentifiersRepository = null;
            platform = null;
        }
        
        /// <summary>
        /// Returns null when the stored version equals the current one; otherwise it stores the
        /// current version and returns both. Example: stored "1.2.0" with current "1.3.0" returns
        /// ("1.2.0", "1.3.0") and stores "1.3.0", so the next call returns null.
        /// </summary>
        public SdkVersions CheckSdkVersionChanges()
        {
            string currentSdkVersion = VersionParameters.SdkVersion;
            
            SdkToolsEntry sdkToolsEntry = sdkToolsRepository.GetAll().FirstOrDefault();
            string prevSdkVersion = sdkToolsEntry?.GetMetadataByKey("sdkVersion");

            // A missing entry or an empty stored version is treated as a first install, and
            // "0.0.0" is reported as the previous version. A stored entry is kept and updated.
            if (sdkToolsEntry == null || String.IsNullOrEmpty(prevSdkVersion))
            {
                // storedEntry records whether an entry already existed, which picks Update over
                // Add so a second entry is not created.
                var storedEntry = sdkToolsEntry;
                sdkToolsEntry = storedEntry ?? new SdkToolsEntry();
                sdkToolsEntry.SetMetadataByKey("sdkVersion", currentSdkVersion);
                if (storedEntry == null)
                    sdkToolsRepository.Add(sdkToolsEntry);
                else
                    sdkToolsRepository.Update(sdkToolsEntry);
                return new SdkVersions("0.0.0", currentSdkVersion);
            }
            
            if (currentSdkVersion != prevSdkVersion)
            {
                sdkToolsEntry.SetMetadataByKey("sdkVersion", currentSdkVersion);
                sdkToolsRepository.Update(sdkToolsEntry);
                return new SdkVersions(prevSdkVersion, currentSdkVersion);
            }

            return null;
        }
    }
}
