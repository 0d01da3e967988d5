/*
 * Platform facade with the same four lifecycle events, readiness check and Initialize as
 * ILifecycleProvider. It adds application, device and display info, of which only display info is
 * asynchronous, plus Coppa control.
 */
using System;
using System.Threading.Tasks;

using LansaVan.Core.External.Tools.Inject;

namespace LansaVan.Core.Internal.Platforms
{
    internal interface IPlatform : IReleasable
    {
        event Action OnApplicationStart;
        event Action OnApplicationEnterForeground;
        event Action OnApplicationEnterBackground;
        event Action OnApplicationStop;

        bool ValidateReadinessForInitialization();

        void Initialize();

        ApplicationInfo GetApplicationInfo();

        DeviceInfo GetDeviceInfo();

        Task<DisplayInfo> GetDisplayInfo();

        void CoppaControlEnable();
    }
}
