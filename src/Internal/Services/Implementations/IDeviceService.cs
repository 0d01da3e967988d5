/*
 * Declares a releasable device contract covering device id, UUID, device and display info, SDK
 * version changes and a COPPA switch.
 */
using System.Threading.Tasks;
using LansaVan.Core.External.Tools.Inject;
using LansaVan.Core.Internal.Platforms;

namespace LansaVan.Core.Internal.Services.Implementations
{
    internal interface IDeviceService : IReleasable
    {
        void CoppaControlEnable();

        /// <summary>
        /// Returns only a bool; the id itself is read with GetDeviceId.
        /// </summary>
        bool TryUpdateDeviceId();

        string GetDeviceId();

        string GetUuid();

        DeviceInfo GetDeviceInfo();

        /// <summary>
        /// This is the only asynchronous member here.
        /// </summary>
        Task<DisplayInfo> GetDisplayInfo();

        SdkVersions CheckSdkVersionChanges();
    }
}
