/*
 * Gathers application, device and display details from injected providers and re-raises the
 * lifecycle provider's four application events as its own. Initialize starts the lifecycle
 * provider and attaches one private handler per event; Release detaches them and clears the flag
 * that Initialize checks, so Release before Initialize does nothing. The Get methods query their
 * provider afresh on every call, return new objects and do not depend on Initialize.
 */
using System.Threading.Tasks;
using LansaVan.Core.External.Dependencies.Providers;
using LansaVan.Core.External.Tools;

namespace LansaVan.Core.Internal.Platforms
{
    internal sealed class Platform : IPlatform
    {
        private readonly IApplicationProvider applicationProvider;
        private readonly IDeviceProvider deviceProvider;
        private readonly IDisplayProvider displayProvider;
        private readonly ILifecycleProvider lifecycleProvider;

        /// <summary>
        /// True between Initialize and Release; guards Release so handlers are removed only after
        /// they were added.
        /// </summary>
        private bool initialized;

        /// <summary>
        /// Subscribers attach here rather than to the lifecycle provider, so Release cuts them all
        /// off at once without touching their subscriptions.
        /// </summary>
        public event System.Action OnApplicationStart;
        public event System.Action OnApplicationEnterForeground;
        public event System.Action OnApplicationEnterBackground;
        public event System.Action OnApplicationStop;

        public Platform(IApplicationProvider applicationProvider,
            IDeviceProvider deviceProvider,
            IDisplayProvider displayProvider,
            ILifecycleProvider lifecycleProvider)
        {
            Ensure.ArgumentNotNull(applicationProvider, nameof(applicationProvider));
            Ensure.ArgumentNotNull(deviceProvider, nameof(deviceProvider));
            Ensure.ArgumentNotNull(displayProvider, nameof(displayProvider));
            Ensure.ArgumentNotNull(lifecycleProvider, nameof(lifecycleProvider));

            this.applicationProvider = applicationProvider;
            this.deviceProvider = deviceProvider;
            this.displayProvider = displayProvider;
            this.lifecycleProvider = lifecycleProvider;
        }

        public void Release()
        {
            if (!initialized)
            {
                return;
            }

              lifecycleProvider.OnApplicationStart -= ApplicationStartEventHandler;
              lifecycleProvider.OnApplicationEnterForeground -= ApplicationEnterForegroundEventHandler;
              lifecycleProvider.OnApplicationEnterBackground -= ApplicationEnterBackgroundEventHandler;
              lifecycleProvider.OnApplicationStop -= ApplicationStopEventHandler;
              initialized = false;
        }

        public void Initialize()
        {
            Ensure.NotInitialized(typeof(Platform), initialized);

            // The provider is initialized before the handlers are attached, so any event it raises
            // during its own Initialize is not forwarded.
            lifecycleProvider.Initialize();
            lifecycleProvider.OnApplicationStart += ApplicationStartEventHandler;
            lifecycleProvider.OnApplicationEnterForeground += ApplicationEnterForegroundEventHandler;
            lifecycleProvider.OnApplicationEnterBackground += ApplicationEnterBackgroundEventHandler;
            lifecycleProvider.OnApplicationStop += ApplicationStopEventHandler;
            initialized = true;
        }

        /// <summary>
        /// Builds a new object per call; Bundle stays null.
        /// </summary>
        public ApplicationInfo GetApplicationInfo()
        {
            return new ApplicationInfo
            {
                Version = applicationProvider.GetApplicationVersion(),
                BuildVersion = applicationProvider.GetApplicationBuildVersion()
            };
        }

        public DeviceInfo GetDeviceInfo()
        {
            // The advertising id is preferred, and a null or empty one falls back to the EAS
            // client id. For example "" and "abc" give DeviceIdentifier "abc" while AdvertisingId
            // stays "". Both getters are called again below for their own fields.
            var deviceIdentifier = deviceProvider.GetAdvertisingId();
            if (string.IsNullOrEmpty(deviceIdentifier))
            {
                deviceIdentifier = deviceProvider.GetEasClientDeviceInformationId();
            }

            return new DeviceInfo
            {
                SystemLanguage = deviceProvider.GetSystemLanguage(),
                Os = deviceProvider.GetOs(),
                OsVersion = deviceProvider.GetOsVersion(),
                Manufacturer = deviceProvider.GetManufacturer(),
                Model = deviceProvider.GetModel(),
                TimeZoneOffset = deviceProvider.GetTimeZoneOffset(),
                IsLimitAdTrackingEnabled = deviceProvider.GetIsLimitAdTrackingEnabledState(),
                UserAgent = deviceProvider.GetUserAgent(),
                AdvertisingId = deviceProvider.GetAdvertisingId(),
                SerialId = deviceProvider.GetSerialId(),
                EasClientDeviceInformationId = deviceProvider.GetEasClientDeviceInformationId(),
                DeviceIdentifier = deviceIdentifier,
                Engine = deviceProvider.GetEngine(),
                DeviceType = deviceProvider.GetDeviceType()
            };
        }

        public async Task<DisplayInfo> GetDisplayInfo()
        {
            // The four provider calls are awaited one after another, not in parallel.
            var width = await displayProvider.GetDisplayWidthInPixels();
            var height = await displayProvider.GetDisplayHeightInPixels();
            // A zero width or height gives null instead of a string such as "0x1080"; 1920 and
            // 1080 give "1920x1080".
            var resolution = width == 0 || height == 0 ? null : $"{width}x{height}";

            return new DisplayInfo
            {
                Diagonal = await displayProvider.GetDisplayDiagonal(),
                Ppi = await displayProvider.GetDisplayPpi(),
                Resolution = resolution,
            };
        }

        public void CoppaControlEnable()
        {
            deviceProvider.CoppaControlEnable();
        }

        /// <summary>
        /// Delegates to the lifecycle provider and neither reads nor changes the initialized flag.
        /// </summary>
        public bool ValidateReadinessForInitialization()
        {
            return lifecycleProvider.ValidateReadinessForInitialization();
        }

        #region Event Handlers

        /// <summary>
        /// Each handler re-raises with ?. so an event with no subscribers is skipped instead of
        /// throwing NullReferenceException.
        /// </summary>
        private void ApplicationStartEventHandler()
        {
            OnApplicationStart?.Invoke();
        }

        private void ApplicationEnterForegroundEventHandler()
        {
            OnApplicationEnterForeground?.Invoke();
        }

        private void ApplicationEnterBackgroundEventHandler()
        {
            OnApplicationEnterBackground?.Invoke();
        }

        private void ApplicationStopEventHandler()
        {
            OnApplicationStop?.Invoke();
        }

        #endregion
    }
}
